using System.Collections.Generic;
using UnityEngine;

namespace Platform.View.Cards
{
    /// <summary>
    /// Пул карт сцены: все карты создаются из одного префаба <see cref="CardView"/>, а объекты
    /// выдают и возвращают.
    /// </summary>
    public sealed class CardPool : MonoBehaviour
    {
        [SerializeField] private CardView _prefab;
        /// <summary>Объекты про запас: на первой раздаче не создавать их по одной.</summary>
        [SerializeField] private int _prewarmCount = 24;
        private readonly Stack<CardView> _free = new Stack<CardView>();
        /// <summary>
        /// Tracking issued cards lets Return reject a card from another pool or a second return of
        /// the same card.
        /// </summary>
        private readonly List<CardView> _taken = new List<CardView>();

        /// <summary>Сколько карт сейчас на столе.</summary>
        public int TakenCount => _taken.Count;

        /// <summary>Масштаб карты по оси x, из префаба.</summary>
        public float CardScale => _prefab.transform.localScale.x;

        /// <summary>Выдаёт включённую карту.</summary>
        public CardView Take()
        {
            CardView view = _free.Count > 0 ? _free.Pop() : CreateView();
            view.gameObject.SetActive(true);
            _taken.Add(view);
            return view;
        }

        /// <summary>Карта гаснет и снова в пуле.</summary>
        public void Return(CardView view)
        {
            // Remove returns false for a card not issued or already returned. Such a card is left
            // untouched.
            if (!_taken.Remove(view))
            {
                Debug.LogError("CardPool: возвращают карту, которую этот пул не выдавал.", view);
                return;
            }
            view.gameObject.SetActive(false);
            _free.Push(view);
        }

        /// <summary>Все выданные карты гаснут разом и возвращаются в пул.</summary>
        public void ReturnAll()
        {
            // Every card is pushed back before the list is cleared. Cards taken again later come
            // off the stack in reverse order.
            for (int i = 0; i < _taken.Count; i++)
            {
                _taken[i].gameObject.SetActive(false);
                _free.Push(_taken[i]);
            }
            _taken.Clear();
        }

        private void Awake()
        {
            if (_prefab == null)
            {
                Debug.LogError("CardPool: не задан префаб карты, показывать будет нечем.", this);
                return;
            }
            // If the prefab is missing, prewarming is skipped and Take will fail later.
            for (int i = 0; i < _prewarmCount; i++)
            {
                CardView view = CreateView();
                view.gameObject.SetActive(false);
                _free.Push(view);
            }
        }

        private CardView CreateView()
        {
            // Copies are parented under the pool and created inactive.
            CardView view = Instantiate(_prefab, transform);
            view.gameObject.SetActive(false);
            return view;
        }
    }
}
