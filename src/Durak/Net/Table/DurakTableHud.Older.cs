/*
 * Draws a debug IMGUI panel, toggled by a key, that is shown only on a client observing this
 * table. Label strings are cached and rebuilt whenever the feed's client state or the seats
 * change, so OnGUI only lays out prepared text; the turn timer line is refreshed on its own.
 * Clicks become DurakDecision values sent through DurakTable.SubmitDecision, and which decision a
 * card click makes depends on the turn phase, the transfer toggle and the selected table pair. Sit
 * and stand buttons request seat changes from TableNetwork.
 */
using System.Collections.Generic;
using Durak.Core.Client;
using Durak.Core.Game;
using Platform.Cards;
using Platform.Core.Seats;
using Platform.Net.Seats;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Durak.Net.Table
{
    /// <summary>
    /// Панель стола: места, сколько карт у кого, козырь, бита, своя рука и свои кнопки.
    /// </summary>
    [RequireComponent(typeof(DurakTableFeed),typeof(DurakTable),typeof(TableNetwork))]
    public sealed class DurakTableHud:MonoBehaviour
    {
        const float PanelWidth=360f;
        /// <summary>
        /// Hand buttons wrap after this many cards per row.
        /// </summary>
        const int CardsPerRow=6;

        [Tooltip("Клавиша, открывающая и закрывающая отладочную панель.")]
        [SerializeField]
        Key _toggleKey=Key.F2;
        [Tooltip("Шрифт панели: во встроенном нет ни кириллицы, ни мастей.")]
        [SerializeField]
        Font _font;
        [Tooltip("Видна ли панель сразу.")]
        [SerializeField]
        bool _visible;

        /// <summary>
        /// The three lists below are index-aligned with seats, table pairs and hand cards, and are
        /// refilled together in Rebuild.
        /// </summary>
        string _header=string.Empty;
        readonly List<string> _seatLines=new();
        readonly List<string> _pairLabels=new();
        readonly List<string> _handLabels=new();
        DurakTableFeed _feed;
        DurakTable _table;
        TableNetwork _seats;
        GUIStyle _richLabel;
        /// <summary>
        /// Set by the Defend toggle and not cleared between turns.
        /// </summary>
        bool _transferMode;
        /// <summary>
        /// Index into ClientState.Table of the pair a defending card is played against; -1 means
        /// none, and RebuildPairs resets it to the first unbeaten pair.
        /// </summary>
        int _selectedPair=-1;
        ///<summary>Последнее целое количество секунд до конца хода — строку пересчитывают только когда оно меняется.</summary>
        int _shownSeconds=-1;
        GamePhase _shownPhase;
        string _timerLine=string.Empty;

        void Awake()
        {
            _feed=GetComponent<DurakTableFeed>();
            _table=GetComponent<DurakTable>();
            _seats=GetComponent<TableNetwork>();
            // Both subscriptions are undone in OnDestroy, which relies on these components still
            // being present.
            _feed.ClientStateChanged+=Rebuild;
            _seats.SeatsChanged+=Rebuild;
        }

        void OnDestroy()
        {
            _feed.ClientStateChanged-=Rebuild;
            _seats.SeatsChanged-=Rebuild;
        }

        void Update()
        {
            // Keyboard.current is null when no keyboard is connected.
            if(Keyboard.current!=null&&Keyboard.current[_toggleKey].wasPressedThisFrame)
                _visible=!_visible;
        }

        void OnGUI()
        {
            // The panel draws only when it is toggled on and this client belongs to the table.
            if(!_visible||!IsOurTable())return;

            ApplyFont();
            // The panel is anchored to the top-right corner with a 10-pixel margin and fills the
            // screen height minus the margins.
            GUILayout.BeginArea(new Rect(Screen.width-PanelWidth-10f,10f,PanelWidth,Screen.height-20f),GUI.skin.box);
            DrawContent();
            GUILayout.EndArea();
        }

        void DrawContent()
        {
            if(_feed.ClientState==null)
            {
                GUILayout.Label("Ждём начала партии…");
                return;
            }

            GUILayout.Label(_header,RichLabel());
            GUILayout.Space(6f);
            DrawSeats();
            GUILayout.Space(6f);
            DrawTable();
            GUILayout.Space(6f);
            DrawHand();
            GUILayout.Space(6f);
            DrawActions();
        }

        bool IsOurTable()
        {
            if(!_feed.IsClientInitialized)return false;
            // A pure client shows the panel once initialized; a host shows it only if its local
            // connection is among the table's observers.
            return _feed.IsClientOnlyInitialized||_feed.Observers.Contains(_feed.LocalConnection);
        }

        void DrawSeats()
        {
            var mine=_seats.LocalSeatIndex;
            for(var seat=0;seat<_seatLines.Count;seat++)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label(_seatLines[seat],RichLabel());
                // Sit buttons appear only while the local client has no seat, and only on seats
                // not held by another player, so bot and free seats can be taken.
                if(mine<0&&_seats.GetOccupancy(seat)!=SeatOccupancy.Player)
                {
                    if(GUILayout.Button("Сесть",GUILayout.Width(70f)))
                        _seats.RequestSitDown(seat);
                }
                else if(seat==mine&&GUILayout.Button("Встать",GUILayout.Width(70f)))
                    _seats.RequestStandUp();
                GUILayout.EndHorizontal();
            }
        }

        void DrawTable()
        {
            GUILayout.Label(_pairLabels.Count==0?"Стол пуст":"Стол:");
            // Table pairs are clickable only while defending; beaten pairs stay plain labels, and
            // DrawLabel returns false so only a button click changes the selection.
            var pick=_feed.IsMyTurn&&_feed.MyTurnPhase==GamePhase.Defend;

            for(var index=0;index<_pairLabels.Count;index++)
            {
                // This index is safe because _pairLabels and ClientState.Table are rebuilt from
                // the same state.
                var beaten=_feed.ClientState.Table[index].IsBeaten;
                var label=(index==_selectedPair&&pick?"▶ ":"   ")+_pairLabels[index];

                if(pick&&!beaten?GUILayout.Button(label):DrawLabel(label))
                    _selectedPair=index;
            }
        }

        void DrawHand()
        {
            if(_seats.LocalSeatIndex<0)
            {
                GUILayout.Label("Сядьте на место бота, чтобы играть.");
                return;
            }

            var hand=_feed.ClientState.Hand;
            GUILayout.Label("Ваши карты:");
            // Cards are laid out in rows of six; eight cards give one row of indices 0–5 and one
            // of 6–7.
            for(var start=0;start<hand.Count;start+=CardsPerRow)
            {
                GUILayout.BeginHorizontal();
                for(var index=start;index<hand.Count&&index<start+CardsPerRow;index++)
                {
                    // The button is drawn before IsMyTurn is checked, so the hand stays visible
                    // out of turn but clicks are ignored.
                    if(GUILayout.Button(_handLabels[index],GUILayout.Width(50f))&&_feed.IsMyTurn)
                        PlayCard(hand[index]);
                }
                GUILayout.EndHorizontal();
            }
        }

        void DrawActions()
        {
            if(!_feed.IsMyTurn)
            {
                GUILayout.Label(_seats.LocalSeatIndex>=0?"Ходит другой игрок.":string.Empty);
                return;
            }

            GUILayout.Label(TimerLine(),RichLabel());
            switch(_feed.MyTurnPhase)
            {
                case GamePhase.Defend:
                    // Only defence offers the transfer toggle and Take, and only throwing in
                    // offers Pass; in Attack a card must be played.
                    _transferMode=GUILayout.Toggle(_transferMode,"Перевести картой");
                    Submit(GUILayout.Button("Беру"),DurakDecision.Take());
                    break;
                case GamePhase.ThrowIn:
                    Submit(GUILayout.Button("Пас"),DurakDecision.Pass());
                    break;
            }
            if(_feed.LastMoveRejected)
                GUILayout.Label("Так ходить нельзя — выберите другую карту.");
        }

        void PlayCard(Card card)
        {
            // In Defend a card is sent only in transfer mode or with a pair selected; transfer
            // ignores the pair, otherwise _selectedPair 1 gives Defend(1, card).
            switch(_feed.MyTurnPhase)
            {
                case GamePhase.Attack:
                    Submit(true,DurakDecision.Attack(card));
                    break;
                case GamePhase.ThrowIn:
                    Submit(true,DurakDecision.ThrowIn(card));
                    break;
                case GamePhase.Defend:
                    Submit(_transferMode||_selectedPair>=0,_transferMode
                        ?DurakDecision.Transfer(card)
                        :DurakDecision.Defend(_selectedPair,card));
                    break;
            }
        }

        /// <summary>
        /// The decision is always built, but only sent when its button was pressed this frame.
        /// </summary>
        void Submit(bool pressed,DurakDecision decision)
        {
            if(pressed)_table.SubmitDecision(decision);
        }

        ///<summary>Строка пересчитывается только когда сменились секунда или фаза.</summary>
        string TimerLine()
        {
            // Rounding up shows 1 while 0.3 seconds remain, and the value is clamped at 0 once the
            // deadline passes.
            var remaining=Mathf.Max(0,Mathf.CeilToInt((float)(_feed.MyTurnEndsAt-Time.unscaledTimeAsDouble)));
            // The string is rebuilt only when the whole second or the phase changes, which avoids
            // building a new string on every OnGUI call.
            if(remaining!=_shownSeconds||_feed.MyTurnPhase!=_shownPhase)
            {
                _shownSeconds=remaining;
                _shownPhase=_feed.MyTurnPhase;
                _timerLine=$"<b>Ваш ход — {PhaseText(_feed.MyTurnPhase)}: {remaining} с</b>";
            }
            return _timerLine;
        }

        void Rebuild()
        {
            var state=_feed.ClientState;
            // With no state there is nothing to rebuild; DrawContent shows the waiting text in
            // that case.
            if(state==null)return;

            _header=DescribeHeader(state);
            RebuildSeatLines(state);
            RebuildPairs(state);
            _handLabels.Clear();
            foreach(var card in state.Hand)
                _handLabels.Add(CardText.Short(card));
        }

        string DescribeHeader(DurakClientState state)
        {
            var bottom=state.BottomCard==null?"Без козыря":"Козырь — под колодой: "+CardText.Short(state.BottomCard.Value);
            // A finished game with Loser -1 is shown as a draw.
            var end=!state.IsFinished?string.Empty
                :state.Loser==-1?"\n<b>Партия окончена: ничья</b>"
                :$"\n<b>Партия окончена: дурак — место {state.Loser}</b>";
            return $"<b>Дурак — партия {_feed.ClientGameNumber}</b>\n{bottom}\nКолода: {state.DeckRemaining}   бито: {state.DiscardCount}{end}";
        }

        void RebuildSeatLines(DurakClientState state)
        {
            _seatLines.Clear();
            var mine=_seats.LocalSeatIndex;
            for(var seat=0;seat<_feed.ClientPlayerCount;seat++)
            {
                var who=SeatName(seat);
                var me=seat==mine?" <b>(вы)</b>":string.Empty;
                _seatLines.Add($"{seat}: {who}{me} — карт {state.HandCount(seat)}{RoleOf(state,seat)}");
            }
        }

        void RebuildPairs(DurakClientState state)
        {
            _pairLabels.Clear();
            // Every rebuild moves the selection to the first unbeaten pair; pairs [beaten, open,
            // open] select index 1.
            _selectedPair=-1;
            for(var index=0;index<state.Table.Count;index++)
            {
                var pair=state.Table[index];
                var defense=pair.Defense==null?"?":CardText.Short(pair.Defense.Value);
                _pairLabels.Add($"{CardText.Short(pair.Attack)} ← {defense}");
                if(_selectedPair<0&&!pair.IsBeaten)
                    _selectedPair=index;
            }
        }

        static string RoleOf(DurakClientState state,int seat)
        {
            // Having left the game outranks the defender and attacker roles.
            for(var index=0;index<state.OutSeats.Count;index++)
                if(state.OutSeats[index]==seat)
                    return " · вышел";
            if(seat==state.Defender)return state.DefenderTook?" · берёт":" · отбивается";
            return seat==state.Attacker?" · ходит":string.Empty;
        }

        string SeatName(int seat)=>_seats.GetOccupancy(seat) switch
        {
            SeatOccupancy.Player=>PlayerName(seat),
            SeatOccupancy.Bot=>"бот",
            _=>"свободно — играет бот"
        };

        string PlayerName(int seat)
        {
            var name=_seats.GetOccupantName(seat);
            return string.IsNullOrEmpty(name)?"игрок":name;
        }

        static string PhaseText(GamePhase phase)=>phase switch
        {
            GamePhase.Attack=>"ходите",
            GamePhase.Defend=>"отбивайтесь",
            GamePhase.ThrowIn=>"подкидывайте или пас",
            _=>phase.ToString()
        };

        bool DrawLabel(string label)
        {
            GUILayout.Label(label);
            return false;
        }

        /// <summary>
        /// The style is created once, on first use inside OnGUI, because GUI.skin is read only
        /// there.
        /// </summary>
        GUIStyle RichLabel()=>_richLabel??=new GUIStyle(GUI.skin.label){richText=true};

        void ApplyFont()
        {
            if(_font==null)
            {
                // This error is logged on every OnGUI call while no font is assigned.
                Debug.LogError($"{nameof(DurakTableHud)}: шрифт не задан, кириллица и масти в браузере не покажутся.",this);
                return;
            }
            // The font is set on the current GUI skin before each panel is drawn.
            GUI.skin.font=_font;
        }
    }
}
