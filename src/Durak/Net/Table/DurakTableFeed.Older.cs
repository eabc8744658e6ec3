/*
 * Forwards a game session's start and event notifications from the server to every observing
 * connection through targeted RPCs, and on each client rebuilds a DurakClientState from them. Each
 * event is filtered by the receiving connection's seat. A connection that starts observing, or
 * whose seat has changed, gets the whole current game replayed as a game start followed by every
 * recorded event, flagged as replay. _viewerSeats remembers the seat each connection was last
 * served for, so RefreshViewers can resend only where that changed. Turn and rejection notices go
 * to a single client, looked up by client id.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Client;
using Durak.Core.Game;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Serializing;
using Platform.Net.Seats;
using UnityEngine;

namespace Durak.Net.Table
{
    /// <summary>
    /// Стол игры: сама рассылка событий игроку, сам его ход, присылка решения.
    /// </summary>
    [RequireComponent(typeof(TableNetwork))]
    public sealed class DurakTableFeed:NetworkBehaviour,IDurakTableSource,IDurakMoves
    {
        int _playerCount;
        int _deckCount;

        TableNetwork _seats;
        DurakTableSession _session;
        DurakClientState _clientState;
        /// <summary>
        /// Client id to the seat whose view that connection last received at a game start or
        /// history replay; -1 means a spectator.
        /// </summary>
        readonly Dictionary<int,int> _viewerSeats = new();

        /// <summary>Состояние стола этого подключения; null до первого прихода партии.</summary>
        public DurakClientState ClientState=>_clientState;
        ///<summary>Номер текущей партии — счётчик в HUD.</summary>
        public int ClientGameNumber{get;private set;}
        public int ClientPlayerCount{get;private set;}
        public bool IsMyTurn{get;private set;}
        public GamePhase MyTurnPhase{get;private set;}
        ///<summary>Момент истечения хода к этому подключению.</summary>
        public double MyTurnEndsAt{get;private set;}
        ///<summary>Последний выбор сервер отверг — HUD это покажет.</summary>
        public bool LastMoveRejected{get;private set;}

        /// <summary>Состояние стола изменилось — просить обновиться.</summary>
        public event Action ClientStateChanged;
        /// <summary>Началась новая партия — для журнала.</summary>
        public event Action<DurakGameStart> GameStarted;
        /// <summary>Пришло событие партии.</summary>
        public event Action<DurakEvent,bool> EventReceived;

        public override void Awake()
        {
            base.Awake();
            // ViewerSeatOf reads seats through this, so it must be set before any connection is
            // served.
            _seats=GetComponent<TableNetwork>();
        }

        /// <summary>
        /// Начинает рассылку.
        /// </summary>
        public void Attach(DurakTableSession session,int playerCount,int deckCount)
        {
            _session=session??throw new ArgumentNullException(nameof(session));
            _playerCount=playerCount;
            _deckCount=deckCount;

            // Detach removes exactly these two handlers and clears the session, which also stops
            // SendHistory from replaying anything.
            _session.GameStarted+=SendGameStartToAll;
            _session.EventRaised+=SendEventToAll;
        }

        public void Detach()
        {
            if(_session==null)return;
            _session.GameStarted-=SendGameStartToAll;
            _session.EventRaised-=SendEventToAll;
            _session=null;
        }

        /// <summary>
        /// Looks up the sibling DurakTable on every call and hands it the decision unchanged.
        /// </summary>
        public void Submit(DurakDecision decision)=>GetComponent<DurakTable>().SubmitDecision(decision);

        public override void OnSpawnServer(NetworkConnection connection)
        {
            base.OnSpawnServer(connection);
            // A newly observing connection catches up on the game in progress, if there is one.
            SendHistory(connection);
        }

        public override void OnDespawnServer(NetworkConnection connection)
        {
            // Drops the remembered seat, so a reused client id is not compared against a stale
            // entry.
            _viewerSeats.Remove(connection.ClientId);
            base.OnDespawnServer(connection);
        }

        public override void OnStopClient()
        {
            // Clearing the state makes listeners such as the HUD fall back to their waiting view.
            _clientState=null;
            IsMyTurn=false;
            ClientStateChanged?.Invoke();
            base.OnStopClient();
        }

        ///<summary>Позвать после Stand-ап/Sit-down: иначе подглядит тот, кто только что занял чужой стул.</summary>
        public void RefreshViewers()
        {
            // A connection missing from the map, or one whose seat differs from the stored one,
            // gets a full resend; for example, a spectator stored as -1 who sits at seat 2 is
            // replayed the game as seat 2 sees it.
            foreach(var connection in Observers)
                if(!_viewerSeats.TryGetValue(connection.ClientId,out var seat)||seat!=ViewerSeatOf(connection))
                    SendHistory(connection);
        }

        ///<summary>Этому подключению настал ход.</summary>
        public void SendYourTurn(int clientId,GamePhase phase,double seconds)
        {
            // An unknown client id is ignored; the duration is narrowed to float for the RPC.
            if(ServerManager.Clients.TryGetValue(clientId,out var connection))
                ReceiveYourTurn(connection,phase,(float)seconds);
        }

        ///<summary>Решение отвергнуто — пусть выберет заново.</summary>
        public void SendRejected(int clientId)
        {
            if(ServerManager.Clients.TryGetValue(clientId,out var connection))
                ReceiveRejected(connection);
        }

        void SendGameStartToAll(int number)
        {
            foreach(var connection in Observers)
            {
                // Stores the seat at each game start, so later RefreshViewers calls compare
                // against it.
                var seat=ViewerSeatOf(connection);
                _viewerSeats[connection.ClientId]=seat;
                ReceiveGameStart(connection,number,_playerCount,_deckCount,seat,false);
            }
        }

        void SendEventToAll(DurakEvent gameEvent)
        {
            // Each observer receives its own copy of the event, filtered for its own seat.
            foreach(var connection in Observers)
                ReceiveEvent(connection,DurakEventFilter.ForViewer(gameEvent,ViewerSeatOf(connection)),false);

            if(gameEvent.Type==DurakEventType.FinishHand)
                Debug.Log($"{nameof(DurakTableFeed)} (сервер): {DescribeServerGame()}",this);
        }

        void SendHistory(NetworkConnection connection)
        {
            // There is nothing to replay before the first game or after Detach.
            if(_session==null||_session.Game==null)return;
            var seat=ViewerSeatOf(connection);
            _viewerSeats[connection.ClientId]=seat;
            // The start goes first because ReceiveEvent drops any event that arrives while the
            // client has no state.
            ReceiveGameStart(connection,_session.GameNumber,_playerCount,_deckCount,seat,true);
            foreach(var gameEvent in _session.Game.Events)
                ReceiveEvent(connection,DurakEventFilter.ForViewer(gameEvent,seat),true);
        }

        int ViewerSeatOf(NetworkConnection connection)
        {
            var seat=_seats.FindSeatOfClient(connection.ClientId);
            // Any negative lookup result becomes -1, the spectator value that ReceiveEvent checks
            // for.
            return seat<0?-1:seat;
        }

        [TargetRpc]
        void ReceiveGameStart(NetworkConnection connection,int number,int playerCount,int deckCount,int viewer,bool isReplay)
        {
            // A fresh state replaces the previous game's, and the turn and rejection flags reset
            // with it.
            _clientState=new DurakClientState(viewer,playerCount,deckCount);
            ClientGameNumber=number;
            ClientPlayerCount=playerCount;
            IsMyTurn=false;
            LastMoveRejected=false;
            GameStarted?.Invoke(new DurakGameStart(number,playerCount,deckCount,viewer,isReplay));
            ClientStateChanged?.Invoke();
        }

        [TargetRpc]
        void ReceiveYourTurn(NetworkConnection connection,GamePhase phase,float seconds)
        {
            IsMyTurn=true;
            MyTurnPhase=phase;
            // The server sends a duration, and the client turns it into a deadline on its own
            // unscaled clock; 15 seconds received at local time 100.2 ends at 115.2.
            MyTurnEndsAt=Time.unscaledTimeAsDouble+seconds;
            LastMoveRejected=false;
            ClientStateChanged?.Invoke();
        }

        [TargetRpc]
        void ReceiveRejected(NetworkConnection connection)
        {
            LastMoveRejected=true;
            ClientStateChanged?.Invoke();
        }

        [TargetRpc]
        void ReceiveEvent(NetworkConnection connection,DurakEvent gameEvent,bool isReplay)
        {
            if(_clientState==null)
            {
                Debug.LogError($"{nameof(DurakTableFeed)}: событие {gameEvent.Type} пришло раньше начала партии.",this);
                return;
            }
            _clientState.Apply(gameEvent);
            EventReceived?.Invoke(gameEvent,isReplay);

            // An event by the viewer's own seat means their move went through, so the turn ends;
            // the -1 test keeps a spectator, whose viewer is -1, from matching events that carry
            // no seat.
            if(gameEvent.Seat==_clientState.Viewer&&gameEvent.Seat!=-1)
            {
                IsMyTurn=false;
                LastMoveRejected=false;
            }
            ClientStateChanged?.Invoke();

            if(gameEvent.Type==DurakEventType.FinishHand)
                Debug.Log($"{nameof(DurakTableFeed)} (клиент, место {_clientState.Viewer}): {DescribeClientGame()}",this);
        }

        string DescribeServerGame()
        {
            var game=_session.Game;
            var hands=new System.Text.StringBuilder();
            // Hand sizes are joined in seat order, for example "0,3,5".
            for(var seat=0;seat<_playerCount;seat++)
                hands.Append(seat>0?",":string.Empty).Append(game.HandOf(seat).Count);
            return $"партия {_session.GameNumber} окончена, проигравший {game.Loser}; в руках {hands}; бито {game.DiscardCount}; в колоде {game.DeckRemaining}.";
        }

        string DescribeClientGame()
        {
            var hands=new System.Text.StringBuilder();
            for(var seat=0;seat<ClientPlayerCount;seat++)
                hands.Append(seat>0?",":string.Empty).Append(_clientState.HandCount(seat));
            return $"партия {ClientGameNumber} окончена, проигравший {_clientState.Loser}; в руках {hands}; бито {_clientState.DiscardCount}; в колоде {_clientState.DeckRemaining}.";
        }
    }
}
