/*
 * Buffers round events from the network and hands them to the table one at a time, waiting after
 * a dealt card and after a settled hand for their holds. Tick drives it. While a new round is
 * queued behind the head, everything before it is shown at once (IsCatchingUp), so the table jumps
 * to the new round instead of playing out the old one.
 */
using System;
using System.Collections.Generic;
using Blackjack.Core.Round;

namespace Blackjack.View.Table
{
    public sealed class PresentationQueue
    {
        private readonly Queue<RoundEvent> _pending = new Queue<RoundEvent>();
        private readonly float _cardHold;
        private readonly float _settleHold;
        private float _holdLeft;
        private int _pendingStarts;

        /// <param name="cardHold">Seconds the table holds after a dealt card.</param>
        /// <param name="settleHold">Seconds the table holds after a settled hand.</param>
        public PresentationQueue(float cardHold, float settleHold)
        {
            _cardHold = cardHold;
            _settleHold = settleHold;
        }

        /// <summary>An event, when the table shows it.</summary>
        public event Action<RoundEvent> EventShown;

        /// <summary>True while queued events are being shown at once, without holds.</summary>
        public bool IsCatchingUp { get; private set; }

        public int PendingCount => _pending.Count;

        public void Enqueue(RoundEvent roundEvent)
        {
            if (roundEvent.Type == RoundEventType.RoundStarted)
                _pendingStarts++;
            _pending.Enqueue(roundEvent);
        }

        /// <summary>Counts the hold down and shows whatever is due: one event a tick, or all of
        /// them up to a queued new round.</summary>
        public void Tick(float deltaTime)
        {
            _holdLeft = Math.Max(0f, _holdLeft - deltaTime);
            if (_pending.Count > 0 && _pendingStarts > 0 && _pending.Peek().Type != RoundEventType.RoundStarted)
            {
                IsCatchingUp = true;
                while (_pending.Peek().Type != RoundEventType.RoundStarted)
                    ShowNext();
                IsCatchingUp = false;
                _holdLeft = 0f;
            }

            if (_pending.Count > 0 && _holdLeft <= 0f)
                ShowNext();
        }

        private void ShowNext()
        {
            RoundEvent shown = _pending.Dequeue();
            if (shown.Type == RoundEventType.RoundStarted)
                _pendingStarts--;
            _holdLeft = shown.Type == RoundEventType.CardDealt ? _cardHold
                : shown.Type == RoundEventType.HandSettled ? _settleHold
                : 0f;
            EventShown?.Invoke(shown);
        }
    }
}
