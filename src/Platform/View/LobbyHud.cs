/*
 * Draws the room lobby as an IMGUI panel and sends every player choice to the sibling
 * IRoomBrowser, which owns the server state. Awake finds the browser and picks the starting game
 * from the catalog, and OnGUI then redraws each frame from the browser's State, CurrentRoom,
 * LastProblem and room list. The local fields keep only the draft of a new room: the game entry,
 * one choice index per option, seats, bots and the typed code. Every request to create, join or
 * leave first calls ViewpointTour.RequestStop, so ClubViewpoints restores the camera before the
 * room changes.
 */
using Platform.Core.Rooms;
using Platform.Runtime.Rooms;
using Platform.View.Viewpoints;
using UnityEngine;

namespace Platform.View
{
    /// <summary>
    /// Рисует лобби комнат через IMGUI поверх сцены. Когда сервер недоступен, панель не рисуется.
    /// </summary>
    public sealed class LobbyHud : MonoBehaviour
    {
        [Tooltip("Игра, выбранная при открытии лобби; дальше игрок переключает её сам.")]
        [SerializeField] private string _game = "blackjack";
        [Tooltip("Шрифт панели: во встроенном нет кириллицы, и в браузере надписи пропадут.")]
        [SerializeField] private Font _font;
        [Tooltip("Ширина панели.")]
        [SerializeField] private float _width = 320f;
        [Tooltip("Каталог игр: из него берутся игры, их диапазон мест и настройки.")]
        [SerializeField] private GameCatalog _catalog;

        /// <summary>
        /// Looked up on the same GameObject only, so the browser component must sit beside this one
        /// or the panel never draws.
        /// </summary>
        private IRoomBrowser _browser;
        /// <summary>
        /// Null until a game is selected; DrawCreation then shows only the game picker and a
        /// prompt.
        /// </summary>
        private GameEntry _entry;
        private string _enteredCode = string.Empty;
        private int _seatCount = 5;
        private int _botCount = 2;
        /// <summary>
        /// One entry per option of _entry, each an index into that option's Choices; a new game
        /// gets a fresh array of zeros, so every option starts on its first choice.
        /// </summary>
        private int[] _chosen = new int[0];
        /// <summary>
        /// Starts at negative infinity so the elapsed time is infinite and the "copied" caption
        /// cannot appear before the first copy.
        /// </summary>
        private float _copiedAt = float.NegativeInfinity;

        private void Awake()
        {
            _browser = GetComponent<IRoomBrowser>();
            if (_browser == null)
            {
                Debug.LogError("LobbyHud: рядом нет списка комнат, показывать нечего.", this);
            }

            // Runs even when the browser is missing, so the draft is ready if the panel is shown
            // later.
            SelectStartingGame();
        }

        private void SelectStartingGame()
        {
            if (_catalog == null)
            {
                Debug.LogError("LobbyHud: каталог игр не задан, выбирать не из чего.", this);
                return;
            }

            // TryFind: опечатка в настройке не должна ронять экран.
            if (!GameId.IsValid(_game) || !_catalog.TryFind(new GameId(_game), out GameEntry starting))
            {
                // The panel still works; _entry stays null and the player picks a game from the
                // picker.
                Debug.LogError($"LobbyHud: игры «{_game}» нет в каталоге — игрок выберет сам.", this);
                return;
            }

            Select(starting);
        }

        /// <summary>Выбирает игру и подгоняет выбор настроек и число мест под её пределы.</summary>
        private void Select(GameEntry entry)
        {
            // Seats are clamped into the game's range, then bots are capped by the new seat count:
            // with 5 seats and 2 bots, a game allowing 2–4 seats gives 4 seats and keeps 2 bots,
            // and one allowing exactly 1 seat gives 1 seat and 1 bot.
            _entry = entry;
            _chosen = new int[entry.Options.Count];
            _seatCount = Mathf.Clamp(_seatCount, entry.Seats.Min, entry.Seats.Max);
            _botCount = Mathf.Min(_botCount, _seatCount);
        }

        private void OnGUI()
        {
            // With no browser or an unavailable one nothing is drawn at all, not even the
            // viewpoint hint.
            if (_browser == null || !_browser.IsAvailable)
            {
                return;
            }

            ApplyFont();
            // The area starts 100 px from the top and is 110 px shorter than the screen, which
            // leaves a 10 px margin at the bottom.
            GUILayout.BeginArea(new Rect(10, 100, _width, Screen.height - 110), GUI.skin.box);
            DrawHeader();
            GUILayout.Space(6);
            DrawByState();
            DrawViewpointHint();
            GUILayout.EndArea();
        }

        private void ApplyFont()
        {
            if (_font == null)
            {
                Debug.LogError("LobbyHud: шрифт не задан, кириллица в браузере не покажется.", this);
                return;
            }

            GUI.skin.font = _font;
        }

        private void DrawHeader()
        {
            RoomCode current = _browser.CurrentRoom;
            // Rich text is turned on only for this label so the <b> tags render instead of showing
            // literally.
            GUILayout.Label(current.Exists ? $"<b>Ты в комнате {current}</b>" : "<b>Комнаты</b>", RichLabel());
            if (current.Exists)
            {
                DrawInviteButton(current);
            }

            DrawProblem();
        }

        private void DrawInviteButton(RoomCode current)
        {
            // Application.absoluteURL is empty outside a browser build, so there the button copies
            // the bare room code instead of a link.
            bool hasLink = !string.IsNullOrEmpty(Application.absoluteURL);
            // Unscaled time keeps the two-second "copied" caption independent of Time.timeScale.
            string caption = Time.unscaledTime - _copiedAt < 2f
                ? "Скопировано"
                : hasLink ? "Скопировать ссылку-приглашение" : "Скопировать код комнаты";
            if (!GUILayout.Button(caption))
            {
                return;
            }

            Clipboard.Copy(hasLink ? InviteLink.Build(Application.absoluteURL, current) : current.ToString());
            _copiedAt = Time.unscaledTime;
        }

        private void DrawProblem()
        {
            if (_browser.LastProblem == RoomProblem.None)
            {
                return;
            }

            GUILayout.Label(Explain(_browser.LastProblem));
        }

        private void DrawByState()
        {
            switch (_browser.State)
            {
                // While syncing, the panel shows only a wait message, so no requests can be sent
                // before the server answers.
                case LobbyState.Waiting:
                    GUILayout.Label("Ждём сервер…");
                    break;
                case LobbyState.InRoom:
                    if (GUILayout.Button("Выйти из комнаты", GUILayout.Height(30)))
                    {
                        ViewpointTour.RequestStop();
                        _browser.AskToLeaveRoom();
                    }

                    break;
                default:
                    // Any other state shows the full lobby: the new-room form, the open rooms and
                    // the code entry.
                    DrawCreation();
                    GUILayout.Space(6);
                    DrawRoomList();
                    GUILayout.Space(6);
                    DrawCodeEntry();
                    break;
            }
        }

        /// <summary>Объясняет игроку, почему просьба к серверу не удалась.</summary>
        private static string Explain(RoomProblem problem) =>
            problem switch
            {
                RoomProblem.BadCode => "Код не разобрать. Шесть символов, буквы и цифры.",
                RoomProblem.NoSuchRoom => "Комнаты с таким кодом нет.",
                RoomProblem.RoomNotReady => "Комната ещё открывается, попробуй через миг.",
                RoomProblem.RoomsAreFull => "Сервер больше комнат не держит.",
                RoomProblem.UnknownGame => "Такой игры нет.",
                RoomProblem.BadSettings => "Настройки комнаты не приняты.",
                RoomProblem.NoAnswer => "Сервер не ответил. Проверь связь.",
                _ => string.Empty,
            };

        /// <summary>
        /// Bots are capped by seats once more when the request is sent, so the server never gets
        /// more bots than seats.
        /// </summary>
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
                ViewpointTour.RequestStop();
                _browser.AskToCreateRoom(_entry.Id, _seatCount, Mathf.Min(_botCount, _seatCount),
                    _entry.BuildOptions(_chosen));
            }
        }

        /// <summary>Переключается на лету: список комнат и вход по коду общие на все игры.</summary>
        private void DrawGamePicker()
        {
            if (_catalog == null)
            {
                return;
            }

            GUILayout.BeginHorizontal();
            // A toggle drawn as a button shows the current game pressed; Select runs only when a
            // different entry is clicked, so clicking the current game does not reset its option
            // choices.
            for (int i = 0; i < _catalog.Count; i++)
            {
                GameEntry entry = _catalog.Get(i);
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
                GUILayout.Label(option.Label, GUILayout.Width(90));
                for (int c = 0; c < option.Choices.Count; c++)
                {
                    // Every choice is drawn as a button-style toggle, and the one at _chosen[i]
                    // shows pressed. Clicking another choice stores its index; clicking the
                    // pressed one returns false, so one choice always stays selected.
                    if (GUILayout.Toggle(_chosen[i] == c, option.Choices[c].Label, GUI.skin.button))
                    {
                        _chosen[i] = c;
                    }
                }

                GUILayout.EndHorizontal();
            }
        }

        private void DrawSeatSliders()
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("мест", GUILayout.Width(40));
            // The slider yields a float and the cast truncates it, so a thumb at 3.9 gives 3
            // seats.
            _seatCount = (int)GUILayout.HorizontalSlider(_seatCount, _entry.Seats.Min, _entry.Seats.Max);
            GUILayout.Label(_seatCount.ToString(), GUILayout.Width(20));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("ботов", GUILayout.Width(40));
            // The bots slider is capped by the seat count just set above, so bots can range from
            // zero up to every seat.
            _botCount = (int)GUILayout.HorizontalSlider(_botCount, 0, _seatCount);
            GUILayout.Label(_botCount.ToString(), GUILayout.Width(20));
            GUILayout.EndHorizontal();
        }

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
                // The parsed code is used only for display; the join request below sends the raw
                // room.Code.
                RoomCode.TryParse(room.Code, out RoomCode code);
                GUILayout.Label($"{code}  {room.Game}  {room.PlayerCount}/{room.SeatCount}  {room.Options}");
                if (GUILayout.Button("Войти", GUILayout.Width(60)))
                {
                    ViewpointTour.RequestStop();
                    _browser.AskToJoinRoom(room.Code);
                }

                GUILayout.EndHorizontal();
            }
        }

        private void DrawCodeEntry()
        {
            GUILayout.Label("Код или ссылка-приглашение:");
            GUILayout.BeginHorizontal();
            string entered = GUILayout.TextField(_enteredCode, GUILayout.Width(_width - 90));
            // Any edit clears the browser's last problem, so an error about the old input is not
            // shown next to new text.
            if (entered != _enteredCode)
            {
                _enteredCode = entered;
                _browser.ForgetProblem();
            }

            // The join button is disabled while the field is empty or whitespace; GUI.enabled is
            // restored afterwards, or every control drawn later would be disabled too.
            GUI.enabled = _enteredCode.Trim().Length > 0;
            if (GUILayout.Button("Войти", GUILayout.Width(60)))
            {
                ViewpointTour.RequestStop();
                // The untrimmed text goes to the browser, which receives either a bare code or a
                // full invite link.
                _browser.AskToJoinRoom(_enteredCode);
            }

            GUI.enabled = true;
            GUILayout.EndHorizontal();
        }

        private void DrawViewpointHint()
        {
            // ClubViewpoints sets this count while enabled and resets it to zero when disabled, so
            // the hint appears only when viewpoints exist.
            int points = ViewpointTour.PointCount;
            if (points == 0)
            {
                return;
            }

            GUILayout.Space(10);
            GUILayout.Label($"Осмотреться: 1–{points}, 0 — назад, правая кнопка мыши — повернуть камеру.");
        }

        private static GUIStyle RichLabel() => new GUIStyle(GUI.skin.label) { richText = true };
    }
}
