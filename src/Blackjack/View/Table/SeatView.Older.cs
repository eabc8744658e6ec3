/*
 * Creates and keeps one seat's child anchors: a bet box straight ahead and a row of hand anchors
 * along local X. Build can run again on a seat that is already built. Existing anchors are reused
 * through the serialized fields, missing ones are added, surplus ones are hidden, and all are
 * repositioned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Blackjack.View.Table
{
    /// <summary>
    /// Одно место за столом: точка ставки и цепочка точек, куда встают
    /// руки. Точек заведено под максимум рук, лишние спрятаны.
    /// Всё это — дочерние объекты места, поэтому сдвигается вместе с ним.
    /// </summary>
    public sealed class SeatView : MonoBehaviour
    {
        /// <summary>
        /// Serialized but hidden, so the anchors Build creates stay referenced after saving without
        /// being edited by hand.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private Transform _betBox;

        [SerializeField]
        [HideInInspector]
        private List<Transform> _handAnchors = new List<Transform>();

        [SerializeField]
        [HideInInspector]
        private int _index;

        public int Index => _index;

        public Transform BetBox => _betBox;

        public IReadOnlyList<Transform> HandAnchors => _handAnchors;

        public void Build(int index, int maxHands, float betBoxDistance, float handSpacing)
        {
            // Checked before anything is renamed or created, so a bad count leaves the seat
            // untouched.
            if (maxHands < 1)
            {
                throw new ArgumentOutOfRangeException(
                    "maxHands",
                    maxHands,
                    "У места должна быть хотя бы одна рука.");
            }

            _index = index;
            name = string.Format("Seat_{0}", index);

            EnsureBetBox(betBoxDistance);
            EnsureHandAnchors(maxHands, handSpacing);
        }

        public Transform GetHandAnchor(int handIndex)
        {
            if (handIndex < 0 || handIndex >= _handAnchors.Count)
            {
                throw new ArgumentOutOfRangeException(
                    "handIndex",
                    handIndex,
                    string.Format("У места {0} точек раздачи {1}.", Index, _handAnchors.Count));
            }

            return _handAnchors[handIndex];
        }

        private void EnsureBetBox(float betBoxDistance)
        {
            if (_betBox == null)
            {
                _betBox = CreateAnchor("BetBox");
            }

            _betBox.localPosition = Vector3.forward * betBoxDistance;
        }

        private void EnsureHandAnchors(int maxHands, float handSpacing)
        {
            // The list only grows. Rebuilding with fewer hands deactivates the surplus anchors,
            // and GetHandAnchor still returns them because it checks the list count.
            while (_handAnchors.Count < maxHands)
            {
                _handAnchors.Add(CreateAnchor(string.Format("Hand_{0}", _handAnchors.Count)));
            }

            for (int handIndex = 0; handIndex < _handAnchors.Count; handIndex++)
            {
                _handAnchors[handIndex].gameObject.SetActive(handIndex < maxHands);
                _handAnchors[handIndex].localPosition = GetHandOffset(handIndex, handSpacing);
            }
        }

        private static Vector3 GetHandOffset(int handIndex, float handSpacing)
        {
            // Hand 0 sits on the seat origin; with spacing 0.2, hand 2 sits 0.4 along local X.
            return new Vector3(handIndex * handSpacing, 0f, 0f);
        }

        private Transform CreateAnchor(string anchorName)
        {
            var anchor = new GameObject(anchorName).transform;
            // Parented with worldPositionStays false, so the new anchor starts at the seat's local
            // origin.
            anchor.SetParent(transform, false);
            return anchor;
        }
    }
}
