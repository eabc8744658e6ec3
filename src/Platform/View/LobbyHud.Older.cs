/*
 * Draws the lobby panel with IMGUI over the table scene and turns clicks into requests on the
 * IRoomBrowser found on the same GameObject: create a room, join from the list or by code, or
 * leave. What is drawn depends on the browser's State: a wait message, a leave button, or the
 * creation form, room list and code field. Games come from a GameCatalog, and Select resets the
 * chosen options and fits the seat and bot counts to the game's seat range. Each of the four
 * requests first calls ViewpointTour.RequestStop, so any open viewpoint is closed before the room
 * changes.
 */
using Platform.Core.Rooms;
using Platform.Runtime.Rooms;
using UnityEngine;

namespace Platform.View
{
    /// <summary>
    /// Панель лобби: создать комнату, войти по коду, выйти. IMGUI, потому что у платформы нет
    /// своего холста: кроме сцены стола среда эксплуатации ничего не несёт. Панель не создаёт
    /// комнату и не входит в неё: намерение уходит в операцию, дальше всё как у остальных окон.
    /// </summary>
    public sealed class LobbyHud : MonoBehaviour
    {
        /// <summary>
        /// Игра, которая выбрана, как только панель открылась: выбранное окно не начинает
        /// с выбора, а дальше игрок переключает игру сам, кнопкой над списком.
        /// </summary>
        [Tooltip("Игра, выбранная при открытии лобби; дальше игрок переключает её сам.")]
        [SerializeField] private string _game = "blackjack";
        [Tooltip("Каталог игр: из него берутся игры, их диапазон мест и настройки.")]
        [SerializeField] private GameCatalog _catalog;
        [Tooltip("Шрифт панели: во встроенном нет кириллицы, и в браузере надписи пропадут.")]
        [SerializeField] private Font _font;
        [Tooltip("Ширина панели.")]
        [SerializeField] private float _width = 320f;

        /// <summary>
        /// Set in Awake through GetComponent, so the browser has to sit on the same GameObject.
        /// While it is null, OnGUI draws nothing.
        /// </summary>
        private IRoomBrowser _browser;
        private string _enteredCode = string.Empty;
        // Выбор игры и настроек комнаты.
        private GameEntry _entry;
        /// <summary>
        /// These are defaults until a game is chosen, and Select then clamps them. With a seat
        /// range of 2..4, for example, 5 seats become 4, and 2 bots stay 2 because 2 is not above
        /// 4.
        /// </summary>
        private int _seatCount = 5;
        private int _botCount = 2;
        /// <summary>
        /// Holds one choice index per option of the selected game and is indexed like
        /// _entry.Options. After each Select every entry is 0, which is the first choice.
        /// </summary>
        private int[] _chosen = new int[0];
        /// <summary>
        /// Negative infinity keeps the "copied" label hidden until the first copy, because the
        /// current time minus it is infinite.
        /// </summary>
        private float _copiedAt = float.NegativeInfinity;

        private void Awake()
        {
            _browser = GetComponent<IRoomBrowser>();
            if (_browser == null)
            {
                Debug.LogError("LobbyHud: рядом нет списка комнат, показывать нечего.", this);
            }
            // If this fails, _entry stays null and DrawCreation asks the player to pick a game.
            SelectStartingGame();
        }

        private void SelectStartingGame()
        {
            if (_catalog == null)
            {
                Debug.LogError("LobbyHud: каталог игр не задан, выбирать не из чего.", this);
                return;
            }
            // The id is checked with IsValid before a GameId is built from it. A bad id and a
            // missing game are handled the same way.
            if (!GameId.IsValid(_game) || !_catalog.TryFind(new GameId(_game), out GameEntry entry))
            {
                Debug.LogError($"LobbyHud: игры «{_game}» нет в каталоге — игрок выберет сам.", this);
                return;
            }
            Select(entry);
        }

        /// <summary>
        /// Выбор игры сбрасывает её настройки и подгоняет число мест и ботов под её диапазон.
        /// </summary>
        private void Select(GameEntry entry)
        {
            _entry = entry;
            // A fresh array drops the previous game's choices. Its length must equal
            // Options.Count, because DrawGameOptions reads _chosen[i] for each option.
            _chosen = new int[entry.Options.Count];
            _seatCount = Mathf.Clamp(_seatCount, entry.Seats.Min, entry.Seats.Max);
            // Runs after the seats are clamped, so the bot count is capped by the new seat count.
            _botCount = Mathf.Min(_botCount, _seatCount);
        }

        private void OnGUI()
        {
            if (_browser == null || !_browser.IsAvailable)
            {
                return;
            }
            ApplyFont();
            // The area begins 100 px from the top and is Screen.height − 110 tall, so its bottom
            // edge sits 10 px above the screen's bottom.
            GUILayout.BeginArea(new Rect(10f, 100f, _width, Screen.height - 110f), GUI.skin.box);
            DrawHeader();
            GUILayout.Space(6f);
            DrawByState();
            DrawViewpointHint();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Шрифт уходит на все надписи панели: он должен знать кириллицу (см. <see cref="Font"/>).
        /// </summary>
        private void ApplyFont()
        {
            if (_font == null)
            {
                Debug.LogError("LobbyHud: шрифт не задан, кириллица в браузере не покажется.", this);
                return;
            }
            // The skin font applies to everything drawn with it, so it is set on every OnGUI call
            // before any control is drawn.
            GUI.skin.font = _font;
        }

        private void DrawHeader()
        {
            RoomCode current = _browser.CurrentRoom;
            GUILayout.Label(current.Exists ? $"<b>Ты в комнате {current}</b>" : "<b>Комнаты</b>",
                RichLabel());
            if (current.Exists)
            {
                DrawInviteButton(current);
            }
            DrawProblem();
        }

        /// <summary>
        /// Ссылка-приглашение: адрес страницы с кодом комнаты.
        /// В обычной сборке, запущенной как файл, ссылки нет: тогда копируется сам код.
        /// </summary>
        private void DrawInviteButton(RoomCode current)
        {
            bool hasLink = !string.IsNullOrEmpty(Application.absoluteURL);
            // "Скопировано" shows for 2 seconds after a click. Unscaled time is used, so a time
            // scale of 0 does not freeze the label.
            string label = Time.unscaledTime - _copiedAt < 2f
                ? "Скопировано"
                : hasLink ? "Скопировать ссылку-приглашение" : "Скопировать код комнаты";
            if (GUILayout.Button(label))
            {
                // Application.absoluteURL is empty when the page has no address, and then only the
                // room code is copied.
                Clipboard.Copy(hasLink ? InviteLink.Build(Application.absoluteURL, current) : current.ToString());
                _copiedAt = Time.unscaledTime;
            }
        }

        private void DrawProblem()
        {
            if (_browser.LastProblem == RoomProblem.None)
            {
                return;
            }
            // Explain gives an empty string for any problem it does not list.
            GUILayout.Label(Explain(_browser.LastProblem));
        }

        private void DrawByState()
        {
            // States other than Entering and InRoom fall to the default branch and show the
            // creation form, the room list and the code field.
            switch (_browser.State)
            {
                case LobbyState.Entering:
                    GUILayout.Label("Ждём сервер…");
                    break;
                case LobbyState.InRoom:
                    if (GUILayout.Button("Выйти из комнаты", GUILayout.Height(30f)))
                    {
                        Viewpoints.ViewpointTour.RequestStop();
                        _browser.AskToLeaveRoom();
                    }
                    break;
                default:
                    DrawCreation();
                    GUILayout.Space(6f);
                    DrawRoomList();
                    GUILayout.Space(6f);
                    DrawCodeEntry();
                    break;
            }
        }

        private static string Explain(RoomProblem problem)
        {
            switch (problem)
            {
                case RoomProblem.BadCode: return "Код не разобрать. Шесть символов, буквы и цифры.";
                case RoomProblem.NoSuchRoom: return "Комнаты с таким кодом нет.";
                case RoomProblem.StillOpening: return "Комната ещё открывается, попробуй через миг.";
                case RoomProblem.HouseIsFull: return "Сервер больше комнат не держит.";
                case RoomProblem.NoSuchGame: return "Такой игры нет.";
                case RoomProblem.BadOptions: return "Настройки комнаты не приняты.";
                case RoomProblem.RequestDidNotReachServer: return "Сервер не ответил. Проверь связь.";
                default: return string.Empty;
            }
        }

        // --- создание комнаты -----------------------------------------------------------

        private void DrawCreation()
        {
            DrawGamePicker();
            if (_entry == null)
            {
                GUILayout.Label("Выберите игру.");
                return;
            }
            DrawGameOptions();
            DrawSeatSliders();
            if (GUILayout.Button("Создать комнату"))
            {
                Viewpoints.ViewpointTour.RequestStop();
                // The bot count is capped by the seat count again at send time, so the request
                // never holds more bots than seats.
                _browser.AskToCreateRoom(_entry.Id, _seatCount, Mathf.Min(_botCount, _seatCount),
                    _entry.BuildOptions(_chosen));
            }
        }

        private void DrawGamePicker()
        {
            if (_catalog == null)
            {
                return;
            }
            GUILayout.BeginHorizontal();
            for (int i = 0; i < _catalog.Count; i++)
            {
                GameEntry entry = _catalog.Get(i);
                // A toggle that is already on returns true on every frame. The check against
                // _entry keeps Select, and its reset of the options, for a click on a different
                // game.
                if (GUILayout.Toggle(entry == _entry, entry.DisplayName, GUI.skin.button) && entry != _entry)
                {
                    Select(entry);
                }
            }
            GUILayout.EndHorizontal();
        }

        private void DrawGameOptions()
        {
            for (int i = 0; i < _entry.Options.Count; i++)
            {
                GameOptionDefinition option = _entry.Options[i];
                GUILayout.BeginHorizontal();
                GUILayout.Label(option.Label, GUILayout.Width(90f));
                for (int choice = 0; choice < option.Choices.Count; choice++)
                {
                    // The index of the lit toggle is stored in the slot for this option.
                    if (GUILayout.Toggle(_chosen[i] == choice, option.Choices[choice].Label, GUI.skin.button))
                    {
                        _chosen[i] = choice;
                    }
                }
                GUILayout.EndHorizontal();
            }
        }

        private void DrawSeatSliders()
        {
            GameSeats seats = _entry.Seats;
            GUILayout.BeginHorizontal();
            GUILayout.Label("мест", GUILayout.Width(40f));
            // The slider returns a float and the cast truncates it, so 3.9 becomes 3.
            _seatCount = (int)GUILayout.HorizontalSlider(_seatCount, seats.Min, seats.Max);
            GUILayout.Label(_seatCount.ToString(), GUILayout.Width(20f));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("ботов", GUILayout.Width(40f));
            // The bot slider's maximum is the current seat count, so lowering the seats also
            // narrows the range for bots.
            _botCount = (int)GUILayout.HorizontalSlider(_botCount, 0f, _seatCount);
            GUILayout.Label(_botCount.ToString(), GUILayout.Width(20f));
            GUILayout.EndHorizontal();
        }

        // --- список комнат --------------------------------------------------------------

        private void DrawRoomList()
        {
            if (_browser.RoomCount == 0)
            {
                GUILayout.Label("Открытых комнат нет.");
                return;
            }
            for (int i = 0; i < _browser.RoomCount; i++)
            {
                RoomInfo room = _browser.GetRoom(i);
                GUILayout.BeginHorizontal();
                // The result of TryParse is ignored. The parsed code is only shown, and joining
                // sends the raw room.Code.
                RoomCode.TryParse(room.Code, out var code);
                GUILayout.Label($"{code}  {room.Game}  {room.PlayerCount}/{room.SeatCount}  {room.Options}");
                if (GUILayout.Button("Войти", GUILayout.Width(60f)))
                {
                    Viewpoints.ViewpointTour.RequestStop();
                    _browser.AskToJoinRoom(room.Code);
                }
                GUILayout.EndHorizontal();
            }
        }

        private void DrawCodeEntry()
        {
            GUILayout.Label("Код или ссылка-приглашение:");
            GUILayout.BeginHorizontal();
            string entered = GUILayout.TextField(_enteredCode, GUILayout.Width(_width - 90f));
            // The browser's problem message is cleared only when the text actually changes, not on
            // every frame.
            if (entered != _enteredCode)
            {
                _enteredCode = entered;
                _browser.ForgetProblem();
            }
            // GUI.enabled is global IMGUI state, so the Войти button is greyed out while the field
            // is empty or all spaces. It must be set back to true afterward, or later controls
            // would stay disabled.
            GUI.enabled = _enteredCode.Trim().Length > 0;
            if (GUILayout.Button("Войти", GUILayout.Width(60f)))
            {
                Viewpoints.ViewpointTour.RequestStop();
                _browser.AskToJoinRoom(_enteredCode);
            }
            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }

        private void DrawViewpointHint()
        {
            int points = Viewpoints.ViewpointTour.PointCount;
            // PointCount is 0 while no viewpoint host is enabled, and then the hint is hidden.
            if (points == 0)
            {
                return;
            }
            GUILayout.Space(10f);
            GUILayout.Label($"Осмотреться: 1–{points}, 0 — назад, правая кнопка мыши — повернуть камеру.");
        }

        private static GUIStyle RichLabel()
        {
            // A new style is built on each call. richText lets the header's <b> tags render as
            // bold.
            return new GUIStyle(GUI.skin.label) { richText = true };
        }
    }
}
