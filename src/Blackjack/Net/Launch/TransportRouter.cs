/*
 * Picks the client transport inside a FishNet Multipass and starts server or client connections
 * through it. Awake resolves the choice once (Auto becomes WebSocket in a WebGL player and UDP
 * elsewhere), finds the first matching Bayou or Tugboat transport and copies the public host into
 * the editable host. StartClient then writes the address into that transport before selecting it
 * and connecting: for WebSocket the page's host and scheme with the public WebSocket port, for UDP
 * the typed host. OnGUI draws a small connect panel only while neither the server nor the client
 * has started.
 */
using FishNet.Managing;
using FishNet.Transporting;
using FishNet.Transporting.Bayou;
using FishNet.Transporting.Multipass;
using FishNet.Transporting.Tugboat;
using UnityEngine;
using UnityEngine.Serialization;

namespace Blackjack.Net.Launch
{
    /// <summary>
    /// Only the serialized setting can hold Auto; Resolve always turns it into Udp or WebSocket, so
    /// _resolved never holds it.
    /// </summary>
    public enum TransportChoice
    {
        Auto,
        Udp,
        WebSocket,
    }

    /// <summary>
    /// Связывает клиент выбранным транспортом и подставляет адрес, который ждет сервер.
    ///
    /// Установка адреса и порта лежит на самих транспортах (Bayou.SetClientAddress,
    /// Transport.SetPort). Поэтому перед StartConnection(false) клиенту задают адрес
    /// транспорта, через который он сейчас пойдет.
    /// </summary>
    [RequireComponent(typeof(NetworkManager))]
    public sealed class TransportRouter : MonoBehaviour
    {
        [Tooltip("Подключаться сразу при запуске, не ожидая нажатия. В редакторе не действует.")]
        [FormerlySerializedAs("_autoConnectInBrowser")]
        [SerializeField] private bool _autoConnect = true;

        [Tooltip("Multipass, который держит все транспорты.")]
        [SerializeField] private Multipass _multipass;

        [Tooltip("Рисовать свои кнопки старта.")]
        [SerializeField] private bool _drawButtons = true;

        [Tooltip("Чем связывается клиент. Auto решает по площадке.")]
        [SerializeField] private TransportChoice _clientTransport = TransportChoice.Auto;

        /// <summary>
        /// AimAtServingPage gives this port only to the Bayou client; nothing here changes the port
        /// the server listens on.
        /// </summary>
        [Tooltip("Порт, на который стучится браузер. Не тот, что слушает сервер: между " +
                 "ними стоит nginx с сертификатом.")]
        [SerializeField] private ushort _publicWebSocketPort = 7771;

        /// <summary>
        /// Awake copies this into _host, and only the UDP path reads _host.
        /// </summary>
        [Tooltip("Узел, к которому подключается настольная сборка. В редакторе не используется.")]
        [SerializeField] private string _publicHost = "play.example";

        [Tooltip("В редакторе поднимать соединение сразу: главный редактор хостом, " +
                 "виртуальные игроки клиентами.")]
        [SerializeField] private bool _autoStartInEditor = true;

        [Tooltip("Шрифт кнопок: во встроенном нет кириллицы, в браузере надписи пропадут.")]
        [SerializeField] private Font _font;

        private NetworkManager _manager;
        private TransportChoice _resolved;
        /// <summary>
        /// Stays -1 when Multipass is missing or holds no transport of the resolved kind;
        /// StartClient then logs an error and does nothing.
        /// </summary>
        private int _clientIndex = -1;
        /// <summary>
        /// The host field edits this value, and AimAtPublicServer trims it before use.
        /// </summary>
        private string _host = string.Empty;

        public TransportChoice ResolvedTransport => _resolved;

        /// <summary>
        /// False only inside a WebGL player. It both blocks StartServer and makes Auto resolve to
        /// WebSocket.
        /// </summary>
        public static bool CanHost =>
            Application.platform != RuntimePlatform.WebGLPlayer;

        private void Awake()
        {
            _manager = GetComponent<NetworkManager>();
            _resolved = Resolve(_clientTransport);
            // Needs _multipass assigned at Awake; a null Multipass leaves the index at -1 for the
            // component's lifetime.
            _clientIndex = FindTransportIndex(_resolved);
            _host = _publicHost;
        }

        private void Start()
        {
            if (StartInEditor())
                return;

            if (_autoConnect)
                StartClient();
        }

        private bool StartInEditor()
        {
            return false;
        }

        /// <summary>
        /// StartServer only logs and returns on failure, so StartClient runs whether or not the
        /// server came up.
        /// </summary>
        public void StartHost()
        {
            StartServer();
            StartClient();
        }

        /// <summary>
        /// Сервер поднимает сразу все транспорты Multipass.
        /// </summary>
        public void StartServer()
        {
            if (_multipass == null)
            {
                Debug.LogError("TransportRouter: Multipass не задан, сервер не поднять.", this);
                return;
            }

            if (!CanHost)
            {
                Debug.LogError(
                    "TransportRouter: страница в браузере не может слушать порт, " +
                    "сервер не поднять.",
                    this);
                return;
            }

            _multipass.StartConnection(true);
        }

        public void StartClient()
        {
            if (_multipass == null || _clientIndex < 0)
            {
                Debug.LogError(
                    $"TransportRouter: транспорт {_resolved} не найден в Multipass, " +
                    "клиент не поднять.",
                    this);
                return;
            }

            // перед подключением целиться в тот транспорт и в те адреса, которые сейчас
            // пойдут
            AimAtServingPage();
            // Both methods are called, but each returns at once unless _resolved is its own kind,
            // so only one of them changes a transport.
            AimAtPublicServer();

            // Selects the client transport first so that Multipass routes client traffic through
            // the same index that StartConnection starts.
            _multipass.SetClientTransport(_clientIndex);
            _multipass.StartConnection(false, _clientIndex);
        }

        private void DrawConnectButton()
        {
            // While the client is still starting, a label replaces the button so that a second
            // click cannot call StartClient again.
            if (_multipass.GetConnectionState(false) == LocalConnectionState.Starting)
            {
                GUILayout.Label("Подключаюсь…");
                return;
            }

            if (GUILayout.Button("Подключиться", GUILayout.Height(28)))
                StartClient();
        }

        private void DrawHostField()
        {
            if (_resolved != TransportChoice.Udp)
                return;

            GUILayout.Label("Сервер:");
            // TextField returns the edited text each frame; without storing it back, typed
            // characters would be lost.
            _host = GUILayout.TextField(_host);
        }

        /// <summary>
        /// Адрес и схема - со страницы, на которой игру взяли. Порт - публичный порт
        /// WebSocket.
        /// </summary>
        private void AimAtServingPage()
        {
            if (_resolved != TransportChoice.WebSocket)
                return;

            if (!PageAddress.TryRead(Application.absoluteURL, out var host, out var secure))
                return;

            // If the chosen index does not hold a Bayou, the address is left unchanged.
            if (!(_multipass.Transports[_clientIndex] is Bayou bayou))
                return;

            bayou.SetClientAddress(host);
            bayou.SetUseWSS(secure);
            bayou.SetPort(_publicWebSocketPort);

            Debug.Log(
                $"TransportRouter: подключаюсь к {(secure ? "wss" : "ws")}://" +
                $"{host}:{_publicWebSocketPort} - узел и схема взяты со страницы.");
        }

        /// <summary>
        /// По UDP клиент идет на узел, введенный в поле "Сервер".
        /// </summary>
        private void AimAtPublicServer()
        {
            if (_resolved != TransportChoice.Udp)
                return;

            // An empty or blank field leaves Tugboat's own client address in place.
            if (string.IsNullOrWhiteSpace(_host))
                return;

            if (_multipass.Transports[_clientIndex] is Tugboat tugboat)
            {
                tugboat.SetClientAddress(_host.Trim());
                Debug.Log($"TransportRouter: подключаюсь к {_host.Trim()} по UDP.");
            }
        }

        /// <summary>
        /// Auto - решение по площадке: браузер ходит по WebSocket, остальные - по UDP.
        /// </summary>
        private static TransportChoice Resolve(TransportChoice wanted)
        {
            if (wanted != TransportChoice.Auto)
                return wanted;

            if (!CanHost)
                return TransportChoice.WebSocket;

            return TransportChoice.Udp;
        }

        private int FindTransportIndex(TransportChoice choice)
        {
            if (_multipass == null)
                return -1;

            for (var i = 0; i < _multipass.Transports.Count; i++)
            {
                var transport = _multipass.Transports[i];
                var isWs = transport is Bayou;
                var isUdp = transport is Tugboat;

                // Returns the first match. For example, with transports [Tugboat, Bayou] and
                // WebSocket chosen, i = 1.
                if (choice == TransportChoice.WebSocket ? isWs : isUdp)
                    return i;
            }

            return -1;
        }

        private void OnGUI()
        {
            if (!_drawButtons)
                return;
            if (_manager == null)
                return;
            // The panel disappears as soon as either side starts, so the buttons cannot start a
            // second connection.
            if (_manager.IsServerStarted || _manager.IsClientStarted)
                return;

            // Sets the font on the shared GUI skin, so the change also applies to any later IMGUI
            // drawing that uses GUI.skin.
            if (_font != null)
                GUI.skin.font = _font;

            const float width = 320;
            const float height = 150;
            GUILayout.BeginArea(new Rect(10, 100, width, height), GUI.skin.box);
            GUILayout.Label($"Связь: {_resolved}");
            DrawHostField();
            DrawConnectButton();
            GUILayout.EndArea();
        }
    }
}
