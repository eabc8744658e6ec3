using Platform.Cards;
using UnityEngine;

namespace Platform.View.Cards
{
    /// <summary>
    /// Показывает в инспекторе и в сцене карту, которую выбрали: выбор уходит в
    /// <see cref="CardView"/> на том же объекте.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(CardView))]
    public sealed class CardFacePreview : MonoBehaviour
    {
        [SerializeField] private Rank _rank = Rank.Ace;
        [SerializeField] private Suit _suit;
        [SerializeField] private CardView _cardView;

        private void OnEnable()
        {
            // ExecuteAlways makes this run in edit mode as well, so the chosen card shows in the
            // scene.
            ApplySelectedCard();
        }

        private void OnValidate()
        {
            ApplySelectedCard();
        }

        private void ApplySelectedCard()
        {
            if (_cardView == null)
            {
                // The CardView is looked up once, when the field is empty. RequireComponent keeps
                // one on the object.
                _cardView = GetComponent<CardView>();
            }
            _cardView.SetCard(_rank, _suit);
        }
    }
}
