/*
 * Each frame, points every seated figure's arm at a card. The viewer's arm follows their own
 * pointing value, and the others' follow what the network reports for them. Card lookup and
 * whether an arm is busy come from the two delegates, and the arms come from DurakSeatFigures.
 * _active remembers per seat whether the arm was last left aiming, so the arm is relaxed once when
 * pointing stops rather than every frame.
 */
using System.Collections.Generic;
using Durak.Core.Client;
using Platform.View.Avatars;
using Platform.View.Cards;
using UnityEngine;

namespace Durak.View.Table
{
    /// <summary>
    /// Aims every seat's reach at the card their figure points to: the observer's own under the
    /// cursor, an opponent's at the card the remote of <see cref="IDurakPointing"/> announced.
    /// Knows cards and reaches, not throws.
    /// </summary>
    public sealed class DurakPointing
    {
        /// <summary>Where along a card's length the grip points, 0 = the mouth end.</summary>
        private const float GripShare = 0.4f;

        /// <summary>Pointing at nothing.</summary>
        private const short NoCard = -1;

        private readonly DurakSeatFigures _figures;
        private readonly ThrowTiming _timing;
        private readonly IDurakPointing _net;
        private readonly CardFinder _findCard;
        private readonly ArmCheck _isBusy;
        /// <summary>
        /// Indexed by seat and grown on demand by EnsureSeat.
        /// </summary>
        private readonly List<bool> _active = new List<bool>();

        /// <summary>Whether the card is in the seat's holding, and which view it is.</summary>
        public delegate bool CardFinder(int seat, short pointing, out CardView card);

        /// <summary>Whether the seat's sleeve is spoken for — an overlap mid-throw or a farewell.</summary>
        public delegate bool ArmCheck(int seat);

        public DurakPointing(
            DurakSeatFigures figures, ThrowTiming timing, IDurakPointing net,
            CardFinder findCard, ArmCheck isBusy)
        {
            _figures = figures;
            _timing = timing;
            _net = net;
            _findCard = findCard;
            _isBusy = isBusy;
        }

        /// <summary>
        /// One frame of pointing across the table: the observer's finger at the card under the
        /// cursor, every opponent's at the one they announced (<see cref="NoCard"/> or a card
        /// gone from the holding means they point at nothing); and the observer's own pointing
        /// is published.
        /// </summary>
        public void Tick(int seatCount, int viewer, short ownPointing, float cardLength)
        {
            // A viewer below zero is not seated, so it reports pointing at nothing; without a
            // network nothing is sent.
            _net?.ReportPointing(viewer >= 0 ? ownPointing : NoCard);
            for (var seat = 0; seat < seatCount; seat++)
            {
                Point(seat, seat == viewer ? ownPointing : RemotePointing(seat), cardLength);
            }
        }

        private void Point(int seat, short pointing, float cardLength)
        {
            var arm = _figures.ReachAt(seat);
            EnsureSeat(seat);
            // A missing or busy arm is left alone without Relax, so whatever holds it keeps
            // control; it simply stops counting as aiming.
            if (arm == null || _isBusy(seat))
            {
                _active[seat] = false;
                return;
            }

            // A card no longer in the holding fails the lookup and is treated like NoCard.
            if (pointing != NoCard && _findCard(seat, pointing, out var card))
            {
                AimAt(arm, card, cardLength);
                _active[seat] = true;
            }
            else if (_active[seat])
            {
                // Relaxes only on the step from aiming to idle.
                arm.Relax();
                _active[seat] = false;
            }
        }

        private void AimAt(SeatReach arm, CardView card, float cardLength)
        {
            var cardTransform = card.transform;
            arm.Use(ReachClip.Play);
            arm.Drive(_timing.Hover, 1f, 1f);
            arm.SetPinch(0f);
            // Aims GripShare of the way along the card's forward axis: a length of 0.09 gives a
            // point 0.036 ahead of the card's origin.
            arm.Aim(cardTransform.position + cardTransform.forward * (cardLength * GripShare));
        }

        /// <summary>What the seat's remote figure announced; -1 without a network.</summary>
        private short RemotePointing(int seat)
        {
            // A null network yields NoCard through the null-conditional and the ?? operator.
            return _net?.PointingOf(seat) ?? NoCard;
        }

        /// <summary>Figures can be recreated mid-game; a seat not seen before starts relaxed.</summary>
        private void EnsureSeat(int seat)
        {
            while (_active.Count <= seat) _active.Add(false);
        }
    }
}
