/*
 * Shows a chosen rank and suit on the sibling CardView in edit mode and in play, so a card face
 * can be checked from the inspector. The card is applied when the component is enabled and again
 * on every inspector change.
 */
using Platform.Cards;
using UnityEngine;

namespace Platform.View.Cards
{
    /// <summary>
    /// Показывает в редакторе выбранную карту на CardView, чтобы проверить её лицевую
    /// сторону. На игровом пути не участвует.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(CardView))]
    public sealed class CardFacePreview : MonoBehaviour
    {
        [SerializeField] private Rank _rank = Rank.Ace;
        [SerializeField] private Suit _suit;
        /// <summary>
        /// Filled lazily from the same GameObject if not set; RequireComponent ensures a CardView
        /// is there.
        /// </summary>
        [SerializeField] private CardView _cardView;

        private void OnEnable() => ApplySelectedCard();
        /// <summary>
        /// OnValidate runs on every inspector edit, so changing the rank or suit updates the card
        /// at once.
        /// </summary>
        private void OnValidate() => ApplySelectedCard();

        private void ApplySelectedCard()
        {
            if (_cardView == null)
            {
                _cardView = GetComponent<CardView>();
            }

            _cardView.SetCard(_rank, _suit);
        }
    }
}
