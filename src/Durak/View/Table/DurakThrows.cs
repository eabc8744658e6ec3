/*
 * Routes cards thrown by opponents to one SeatThrow arm per seat. A throw runs in a fixed order.
 * Prepare names the seat and the cards to expect, TryCatch hands each arriving card and its table
 * target to that seat's arm, and Begin starts the gesture. Tick then drives every arm and places
 * its cards each frame. The _preparing arm and the _expected list are the only state shared
 * between these calls, and Begin and CancelAll clear both.
 */
using System.Collections.Generic;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// Бросок карт из рук оппонентов: у каждого места своя рука, карты броска ждутся заранее.
    /// </summary>
    public sealed class DurakThrows
    {
        private readonly DurakSeatFigures _figures;
        private readonly ThrowTiming      _timing;
        private readonly System.Action<CardView, CardTarget> _release;
        /// <summary>
        /// Set by a successful Prepare and cleared by Begin or CancelAll; while it is null,
        /// TryCatch accepts nothing.
        /// </summary>
        private SeatThrow _preparing;
        /// <summary>
        /// Indexed by seat number; a slot stays null until SeatAt first builds an arm for that
        /// seat.
        /// </summary>
        private readonly List<SeatThrow> _seats = new List<SeatThrow>();
        private readonly List<CardView> _expected = new List<CardView>(4);     // карты текущего броска — чтобы не схватить чужие

        public DurakThrows(DurakSeatFigures figures, ThrowTiming timing, System.Action<CardView, CardTarget> release)
        {
            _figures = figures;
            _timing  = timing;
            _release = release;
        }

        /// <summary>Хоть одна рука сейчас тянется к картам или бросает их.</summary>
        public bool IsHolding
        {
            get
            {
                for (int a = 0; a < _seats.Count; a++)
                    if (_seats[a] != null && _seats[a].IsHolding) return true;
                return false;
            }
        }

        /// <summary>Рука этого оппонента сейчас занята броском.</summary>
        public bool IsBusy(int seat) => seat >= 0 && seat < _seats.Count && _seats[seat] != null && _seats[seat].IsBusy;

        /// <summary>
        /// Следующий бросок этого оппонента: ждать его карты views.
        /// </summary>
        public bool Prepare(int seat, IReadOnlyList<CardView> views)
        {
            SeatThrow arm = SeatAt(seat);
            if (arm == null) return false;

            // Handing the old throw's cards to the release callback empties the arm's card lists,
            // so the new throw holds only cards caught after this call; a busy arm is also sent to
            // Returning.
            arm.ReleaseNow();      // предыдущий бросок сразу отпускает свои карты
            _preparing = arm;
            _expected.Clear();
            for (int a = 0; a < views.Count; a++) _expected.Add(views[a]);
            return true;
        }

        /// <summary>Отдать карту в бросок — если она из него. Иначе false.</summary>
        public bool TryCatch(CardView view, CardTarget target)
        {
            // Cards not named by the last Prepare return false and are left for the caller to
            // handle.
            if (_preparing == null || !_expected.Contains(view)) return false;
            _preparing.Add(view, target);
            return true;
        }

        /// <summary>Бросок начинается, если в него попали карты.</summary>
        public void Begin(float cardLength)
        {
            // A throw that caught no cards is dropped without moving the arm, so the arm's
            // gripping phase always has a first card to aim at.
            if (_preparing != null && _preparing.HasCards) _preparing.Begin(cardLength);
            _preparing = null;
            _expected.Clear();
        }

        /// <summary>Руки продвигаются каждым кадром.</summary>
        public void Tick(float deltaTime)
        {
            for (int a = 0; a < _seats.Count; a++)
                if (_seats[a] != null)
                {
                    _seats[a].Tick(deltaTime);
                    // Placing after Tick lets a phase change made this frame, such as the cards
                    // being taken into the palm, show in the same frame.
                    _seats[a].PlaceCards(deltaTime);
                }
        }

        /// <summary>Рука этого оппонента сразу отпускает свои карты.</summary>
        public void Yield(int seat)
        {
            if (seat >= 0 && seat < _seats.Count) _seats[seat]?.Yield();
        }

        public void CancelAll()
        {
            for (int a = 0; a < _seats.Count; a++) _seats[a]?.Cancel();
            _preparing = null;
            _expected.Clear();
        }

        private SeatThrow SeatAt(int seat)
        {
            SeatReach reach = _figures.ReachAt(seat);
            if (reach == null) return null;
            while (_seats.Count <= seat) _seats.Add(null);
            // The loop above pads the list with nulls so the index equals the seat number (seat 3
            // on an empty list adds four slots); each arm is built once and then reused.
            return _seats[seat] ??= new SeatThrow(reach, _timing, _release);
        }
    }
}
