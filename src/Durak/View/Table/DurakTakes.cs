/*
 * Each seat's cards are tracked while that seat's figure gathers them. A SeatTake is created
 * lazily, and only for seats whose figure reports a reach. Prepare marks one seat and the card
 * view expected next and closes every other seat. The following TryCatch of that exact view adds
 * it to the marked seat, while any other view is offered to each seat in turn to retarget. Tick
 * advances and places the cards of every seat each frame, and CancelAll stops all seats and clears
 * any pending preparation.
 */
using System;
using System.Collections.Generic;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;

namespace Durak.View.Table
{
    public sealed class DurakTakes
    {
        private readonly DurakSeatFigures _figures;
        private readonly TakeTiming _timing;
        private readonly Action<CardView, CardTarget> _release;
        /// <summary>
        /// Indexed by seat number, with null gaps for seats that never had a take.
        /// </summary>
        private readonly List<SeatTake> _seats = new List<SeatTake>();

        private SeatTake _preparing;
        private CardView _expected;
        private float _cardLength;

        public DurakTakes(DurakSeatFigures figures, TakeTiming timing,
                          Action<CardView, CardTarget> release)
        {
            _figures = figures;
            _timing = timing;
            _release = release;
        }

        public bool IsHolding
        {
            get
            {
                for (int i = 0; i < _seats.Count; i++)
                {
                    if (_seats[i] != null && _seats[i].HasCards) { return true; }
                }
                return false;
            }
        }

        /// <summary>
        /// Out-of-range or never-created seats read as not busy and holding nothing.
        /// </summary>
        public bool IsBusy(int seat) { return seat >= 0 && seat < _seats.Count && _seats[seat] != null && _seats[seat].IsBusy; }
        public bool HoldsCardsOf(int seat) { return seat >= 0 && seat < _seats.Count && _seats[seat] != null && _seats[seat].HasCards; }

        public bool Prepare(int seat, CardView view, float cardLength)
        {
            SeatTake take = SeatAt(seat);
            // Other seats are closed before the null check, so even a failed Prepare closes them.
            CloseExcept(take);
            if (take == null) { return false; }
            _preparing = take;
            _expected = view;
            _cardLength = cardLength;
            return true;
        }

        public bool TryCatch(CardView view, CardTarget target)
        {
            if (_preparing != null && view == _expected)
            {
                // A Prepare covers exactly one card; the slot is cleared after the catch.
                _preparing.Add(view, target, _cardLength);
                _preparing = null;
                _expected = null;
                return true;
            }
            for (int i = 0; i < _seats.Count; i++)
            {
                // The first seat that accepts the retarget wins; the rest are not asked.
                if (_seats[i] != null && _seats[i].Retarget(view, target)) { return true; }
            }
            return false;
        }

        public void EndPrepare()
        {
            _preparing = null;
            _expected = null;
        }

        public void CloseAll() { CloseExcept(null); }
        public void Yield(int seat) { if (seat >= 0 && seat < _seats.Count) { _seats[seat]?.Yield(); } }
        public void Forget(CardView view) { for (int i = 0; i < _seats.Count; i++) { _seats[i]?.Forget(view); } }

        /// <summary>Продвигает взятия всех мест и расставляет их карты.</summary>
        public void Tick(float deltaTime)
        {
            for (int i = 0; i < _seats.Count; i++)
            {
                if (_seats[i] == null) { continue; }
                _seats[i].Tick(deltaTime);
                _seats[i].PlaceCards(deltaTime);
            }
        }

        public void CancelAll()
        {
            for (int i = 0; i < _seats.Count; i++) { _seats[i]?.Cancel(); }
            EndPrepare();
        }

        private void CloseExcept(SeatTake keep)
        {
            for (int i = 0; i < _seats.Count; i++)
            {
                if (_seats[i] != null && !ReferenceEquals(_seats[i], keep)) { _seats[i].Close(); }
            }
        }

        private SeatTake SeatAt(int seat)
        {
            SeatReach reach = _figures.ReachAt(seat);
            if (reach == null) { return null; }
            // Pads the list with nulls up to the seat index; for seat 3 on an empty list, four
            // entries are added.
            while (_seats.Count <= seat) { _seats.Add(null); }
            // Created once per seat and reused afterwards.
            return _seats[seat] ?? (_seats[seat] = new SeatTake(reach, _timing, _release));
        }
    }
}
