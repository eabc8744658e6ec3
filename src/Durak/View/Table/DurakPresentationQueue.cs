/*
 * Buffers deals and events from the network and hands them to the view one at a time, waiting
 * after each event for its animation hold. Tick drives it: the hold counts down, and the head is
 * shown when the hold ends. The head is instead shown at once, in a loop, when it is a replay or
 * while any live deal is still queued. The view receives items through GameShown and EventShown,
 * and IsCatchingUp tells handlers they are inside such a burst.
 */
using System;
using System.Collections.Generic;
using Durak.Core.Client;
using Durak.Core.Game;

namespace Durak.View.Table
{
    /// <summary>
    /// Replays what the network has already decided at a comfortable pace.
    /// <para>
    /// After each state change the queue holds for the length of its card move
    /// (<see cref="HoldOf"/>), so a card is not moved again on top of an animation still running.
    /// </para>
    /// <para>
    /// Replay is judged per item, never by a count: each queued deal and event carries whether
    /// it is replayed.
    /// </para>
    /// </summary>
    public sealed class DurakPresentationQueue
    {
        /// <summary>A draw.</summary>
        public const float DrawHold = 0.12f;

        /// <summary>A play, a defence, a transfer or a throw-in.</summary>
        public const float PlayHold = 0.35f;

        /// <summary>Taking the cards or beating them off.</summary>
        public const float CollectHold = 0.45f;

        private readonly Queue<Item> _pending = new Queue<Item>();
        /// <summary>
        /// Seconds left before the next item may show; it is never negative.
        /// </summary>
        private float _holdLeft;
        /// <summary>
        /// How many non-replay deals are queued; while it is above zero, every queued item is
        /// flushed so the view jumps to the new game.
        /// </summary>
        private int _pendingLiveStarts;

        /// <summary>A deal the view should present.</summary>
        public event Action<DurakGameStart> GameShown;

        /// <summary>A state change, paced by the view's hand movements.</summary>
        public event Action<DurakEvent> EventShown;

        /// <summary>True while queued items are being shown at once, without holds.</summary>
        public bool IsCatchingUp { get; private set; }

        /// <summary>Nothing waits and nothing is still being played out.</summary>
        public bool IsIdle => _pending.Count == 0 && _holdLeft <= 0f;

        public int PendingCount => _pending.Count;

        /// <summary>Called when a deal arrives from the network.</summary>
        public void Enqueue(DurakGameStart start)
        {
            // Replayed deals are not counted, so they never force a flush of the live items behind
            // them.
            if (!start.IsReplay) _pendingLiveStarts++;
            _pending.Enqueue(new Item(start));
        }

        /// <summary>Called when a state change arrives from the network.</summary>
        public void Enqueue(DurakEvent gameEvent, bool isReplay)
        {
            _pending.Enqueue(new Item(gameEvent, isReplay));
        }

        /// <summary>Counts the hold down and shows whatever is due.</summary>
        public void Tick(float deltaTime)
        {
            _holdLeft = Math.Max(0f, _holdLeft - deltaTime);
            if (MustShowAtOnce())
            {
                ShowAtOnce();
                return;
            }
            // Only one paced item is shown per tick. A deal sets no hold, so an event after it can
            // show on the next tick.
            if (_pending.Count > 0 && _holdLeft <= 0f) ShowNext();
        }

        /// <summary>
        /// The event at the queue's head, for the view to look at before the animation starts.
        /// False while a deal is next or nothing is waiting.
        /// </summary>
        public bool TryPeekEvent(out DurakEvent gameEvent)
        {
            var peeked = _pending.Count > 0 && !_pending.Peek().IsStart;
            gameEvent = peeked ? _pending.Peek().Event : default;
            return peeked;
        }

        /// <summary>Drops everything and stops the wait.</summary>
        public void Clear()
        {
            _pending.Clear();
            // Reset together with the queue; a stale count would make later items flush without
            // pacing.
            _pendingLiveStarts = 0;
            _holdLeft = 0f;
        }

        /// <summary>Time a state change holds the hand still, by its animation.</summary>
        public static float HoldOf(DurakEventType type)
        {
            switch (type)
            {
                case DurakEventType.CardDrawn: return DrawHold;
                case DurakEventType.Attacked:
                case DurakEventType.Defended:
                case DurakEventType.Transferred:
                case DurakEventType.ThrownIn: return PlayHold;
                case DurakEventType.PickedUp:
                case DurakEventType.BeatOff: return CollectHold;
                // Events without an animation hold nothing, so the next item may show on the
                // following tick.
                default: return 0f;
            }
        }

        /// <summary>
        /// Whether the head of the queue is shown without waiting: everything while a live deal
        /// is still queued, so the view catches up to the new game, and otherwise any replayed
        /// item.
        /// </summary>
        private bool MustShowAtOnce()
        {
            // Example: the queue [live Attacked, live deal] shows both in one tick because the deal
            // is counted. The queue [replayed CardDrawn, live Attacked] flushes only the CardDrawn,
            // and the Attacked waits for the next tick.
            return _pending.Count > 0 && (_pendingLiveStarts > 0 || _pending.Peek().IsReplay);
        }

        /// <summary>Plays back everything that is already decided, without the times.</summary>
        private void ShowAtOnce()
        {
            IsCatchingUp = true;
            while (MustShowAtOnce()) ShowNext();
            IsCatchingUp = false;
            // ShowNext set a hold for each flushed event; clearing it means nothing waits for
            // animations the burst skipped.
            _holdLeft = 0f;
        }

        private void ShowNext()
        {
            var item = _pending.Dequeue();
            if (item.IsStart)
            {
                // Mirrors the increment in Enqueue and applies only to live deals.
                if (!item.IsReplay) _pendingLiveStarts--;
                GameShown?.Invoke(item.Start);
            }
            else
            {
                EventShown?.Invoke(item.Event);
                _holdLeft = HoldOf(item.Event.Type);
            }
        }

        /// <summary>
        /// One queue entry holding either a deal or an event; IsStart says which, and the other
        /// field is left at default.
        /// </summary>
        private readonly struct Item
        {
            private readonly bool _isStart;
            private readonly bool _isReplay;
            private readonly DurakGameStart _start;
            private readonly DurakEvent _event;

            public Item(DurakGameStart start)
            {
                _isStart = true;
                _isReplay = start.IsReplay;
                _start = start;
                _event = default;
            }

            public Item(DurakEvent gameEvent, bool isReplay)
            {
                _isStart = false;
                _isReplay = isReplay;
                _start = default;
                _event = gameEvent;
            }

            public bool IsStart => _isStart;
            public bool IsReplay => _isReplay;

            public DurakGameStart Start
            {
                get => _start;
            }

            public DurakEvent Event
            {
                get => _event;
            }
        }
    }
}
