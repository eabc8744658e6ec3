/*
 * Lays out a test table with cards from a shared pool. Deal places three face-up heart attacks and
 * an eight-card face-down stockpile at layout poses computed for the table height. A counter of
 * claimed defense slots and an ordered deck list, with its top card last, form the state. Callers
 * are expected to check HasOpenPair and HasDeck before calling ReserveDefense, TakeTop or DeckTop.
 */
using System.Collections.Generic;
using Durak.View.Table;
using Platform.Cards;
using Platform.View.Cards;
using UnityEngine;

namespace Durak.Sandbox
{
    /// <summary>
    /// The stand's table: three open attacks waiting to be beaten and a stockpile to draw from.
    /// </summary>
    public sealed class ReachTable
    {
        /// <summary>
        /// Indexed by pair slot, so this needs at least PairCount entries.
        /// </summary>
        private static readonly Rank[] Attacks = { Rank.Six, Rank.Eight, Rank.Queen };
        private const int PairCount = 3;
        private const int DeckLayers = 8;

        private readonly CardPool _pool;
        private readonly float _height;
        private readonly Vector3 _halfSize;

        private readonly List<CardView> _deck = new List<CardView>();
        private int _defended;

        public ReachTable(CardPool pool, float height, Vector3 halfSize)
        {
            _pool = pool;
            _height = height;
            _halfSize = halfSize;
        }

        public bool HasOpenPair => _defended < PairCount;

        public bool HasDeck => _deck.Count > 0;

        public Vector3 DeckTop => _deck[_deck.Count - 1].transform.position;

        public void Deal()
        {
            // Resetting both here lets Deal be called again for a fresh table.
            _deck.Clear();
            _defended = 0;

            for (int i = 0; i < PairCount; i++)
            {
                CardView attack = _pool.Take();
                attack.SetCard(Attacks[i], Suit.Hearts);
                Lay(attack, DurakCardLayout.PairAttack(i, PairCount, _height));
            }

            for (int i = 0; i < DeckLayers; i++)
            {
                CardView card = _pool.Take();
                card.ShowBack();
                Lay(card, DurakCardLayout.DeckCard(i, _height));
                _deck.Add(card);
            }
        }

        /// <summary>Where the next defense on the oldest open attack is meant to lie.</summary>
        public Pose ReserveDefense()
        {
            // Post-increment hands out slots 0, 1, 2 in turn, and after the third call HasOpenPair
            // turns false.
            return DurakCardLayout.PairDefense(_defended++ , PairCount, _height);
        }

        /// <summary>Hands out the top of the stockpile; the card leaves the deck for good.</summary>
        public CardView TakeTop()
        {
            // The last element is the card laid at the highest deck layer.
            CardView card = _deck[_deck.Count - 1];
            _deck.RemoveAt(_deck.Count - 1);
            return card;
        }

        public bool HitsDeck(Camera camera, Vector2 screenPoint)
        {
            // HasDeck is checked first so that an empty deck is never indexed; only the top card
            // can be hit.
            return HasDeck && CardPicking.HitsCard(camera, _deck[_deck.Count - 1].transform, _halfSize, screenPoint);
        }

        private void Lay(CardView card, Pose pose)
        {
            CardFlights.Place(card, CardTarget.InWorld(pose, _pool.CardScale));
        }
    }
}
