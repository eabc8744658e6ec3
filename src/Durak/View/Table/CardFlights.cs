/*
 * Moves cards along timed flights. Each Flight stores its start and end targets and its elapsed
 * time. Tick re-resolves both targets to world poses every frame, so a card aimed at a moving
 * anchor keeps tracking it. MoveTo and Dismiss create flights through Start, which takes the
 * card's current transform as the origin. Tick and FinishAll end flights through Land, which
 * returns dismissed cards to the pool. These paths keep at most one flight per card.
 */
using System.Collections.Generic;
using Platform.View.Cards;
using UnityEngine;

namespace Durak.View.Table
{
    public sealed class CardFlights
    {
        private readonly CardPool _pool;

        /// <summary>
        /// Stored by value in the list, so a changed copy must be written back by index.
        /// </summary>
        private struct Flight
        {
            public CardView View;
            public CardTarget From;
            public CardTarget To;
            public bool ReleaseOnArrival;
            public float Elapsed;

            public Flight(CardView view, CardTarget from, CardTarget to, bool releaseOnArrival)
            {
                View = view;
                From = from;
                To = to;
                ReleaseOnArrival = releaseOnArrival;
                Elapsed = 0f;
            }
        }

        private readonly List<Flight> _flights = new List<Flight>();

        public CardFlights(CardPool pool) => _pool = pool;

        public int Count => _flights.Count;

        // Re-aims an unfinished flight rather than starting a second one.
        public void MoveTo(CardView view, CardTarget to)
        {
            int flying = IndexOf(view);
            if (flying >= 0)
            {
                // A new target restarts the flight from the card's current pose with Elapsed at
                // zero. The same target leaves progress alone.
                if (!_flights[flying].To.IsSameAs(to))
                    _flights[flying] = Start(view, to, releaseOnArrival: false);
                return;
            }

            // A card already resting on the target gets no flight.
            if (!IsAt(view, to))
                _flights.Add(Start(view, to, releaseOnArrival: false));
        }

        // Flies a card off and returns it to the pool on arrival.
        public void Dismiss(CardView view, CardTarget to)
        {
            // Drops any running flight without landing it, so only this new flight releases the
            // card.
            Cancel(view);
            _flights.Add(Start(view, to, releaseOnArrival: true));
        }

        /// <summary>
        /// Removes the flight without landing it: the card stays where it is and is not returned to
        /// the pool, even after a Dismiss.
        /// </summary>
        public void Cancel(CardView view)
        {
            int flying = IndexOf(view);
            if (flying >= 0)
                RemoveAt(flying);
        }

        public void Tick(float deltaTime)
        {
            // Walks backwards because removal swaps the last flight into slot i, and that flight
            // has already been ticked this frame.
            for (int i = _flights.Count - 1; i >= 0; i--)
            {
                Flight flight = _flights[i];
                flight.Elapsed += deltaTime;

                // With FlightSeconds at 0.3, an Elapsed of 0.15 gives t = 0.5. t can pass 1, and
                // CardMotion clamps it, so the last frame lands exactly on the target.
                float t = flight.Elapsed / CardMotion.FlightSeconds;
                Pose pose = CardMotion.At(flight.From.WorldPose(), flight.To.WorldPose(), t);
                Apply(flight.View, pose, CardMotion.ScaleAt(flight.From.Scale, flight.To.Scale, t));

                if (t >= 1f)
                    Land(i);
                else
                    _flights[i] = flight;
            }
        }

        public void FinishAll()
        {
            for (int i = _flights.Count - 1; i >= 0; i--)
            {
                // Snaps the card to its target first, so every card ends exactly there.
                Place(_flights[i].View, _flights[i].To);
                Land(i);
            }
        }

        /// <summary>
        /// Forgets all flights without placing the cards or returning dismissed ones to the pool.
        /// </summary>
        public void Clear() => _flights.Clear();

        public static void Place(CardView view, CardTarget target) =>
            Apply(view, target.WorldPose(), target.Scale);

        private static void Apply(CardView view, Pose pose, float scale)
        {
            Transform t = view.transform;
            t.SetPositionAndRotation(pose.position, pose.rotation);
            // Scale is uniform: Start and IsAt read it back from localScale.x alone.
            t.localScale = new Vector3(scale, scale, scale);
        }

        private static Flight Start(CardView view, CardTarget to, bool releaseOnArrival)
        {
            Transform t = view.transform;
            // The origin is stored in the target's anchor space, so if the anchor moves
            // mid-flight, the start point moves with it.
            CardTarget from = to.OnSameAnchor(new Pose(t.position, t.rotation), t.localScale.x);
            return new Flight(view, from, to, releaseOnArrival);
        }

        private static bool IsAt(CardView view, CardTarget to)
        {
            Transform t = view.transform;
            return CardTarget.IsSame(new Pose(t.position, t.rotation), to.WorldPose(), t.localScale.x, to.Scale);
        }

        private void Land(int index)
        {
            if (_flights[index].ReleaseOnArrival)
                _pool.Return(_flights[index].View);

            RemoveAt(index);
        }

        private void RemoveAt(int index)
        {
            int last = _flights.Count - 1;
            // Overwrites the slot with the last flight and drops the tail, so list order is not
            // kept.
            _flights[index] = _flights[last];
            _flights.RemoveAt(last);
        }

        private int IndexOf(CardView view)
        {
            for (int i = 0; i < _flights.Count; i++)
                if (_flights[i].View == view)
                    return i;

            return -1;
        }
    }
}
