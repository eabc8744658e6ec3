/*
 * Hands out card views cloned from one prefab and takes them back, so cards are reused instead of
 * created and destroyed. Awake fills a free stack in advance. Take pops a view from it, or clones
 * a new one when the stack is empty, and tracks it in the taken list until Return or ReturnAll
 * moves it back. A view is active only while taken, and Take resets it to the plain shade first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Platform.View.Cards
{
    /// <summary>
    /// Пул карт: все они созданы из одного префаба и выдаются повторно.
    /// </summary>
    public sealed class CardPool : MonoBehaviour
    {
        readonly Stack<CardView> _free = new Stack<CardView>();
        readonly List<CardView> _taken = new List<CardView>();

        [SerializeField] CardView _prefab;
        /// <summary>
        /// Views made up front in Awake; more are cloned on demand, so this count is not a cap.
        /// </summary>
        [SerializeField] int _prewarmCount = 24;

        public int TakenCount => _taken.Count;

        /// <summary>Масштаб обычной карты по оси X, взятый из префаба.</summary>
        public float CardScale => _prefab.transform.localScale.x;

        public CardView Take()
        {
            var view = _free.Count > 0 ? _free.Pop() : CreateView();

            view.ClearShade();
            view.gameObject.SetActive(true);
            _taken.Add(view);
            return view;
        }

        public void Return(CardView view)
        {
            // A view missing from the taken list is logged and left alone, so returning a view
            // twice never puts it on the free stack twice.
            if (!_taken.Remove(view))
            {
                Debug.LogError("CardPool: возвращают карту, которую этот пул не выдавал.", view);
                return;
            }

            view.gameObject.SetActive(false);
            _free.Push(view);
        }

        public void ReturnAll()
        {
            for (var i = 0; i < _taken.Count; i++)
            {
                _taken[i].gameObject.SetActive(false);
                _free.Push(_taken[i]);
            }

            _taken.Clear();
        }

        void Awake()
        {
            if (_prefab == null)
            {
                Debug.LogError("CardPool: не задан префаб карты, показывать будет нечем.", this);
                return;
            }

            for (var i = 0; i < _prewarmCount; i++)
            {
                var view = CreateView();
                view.gameObject.SetActive(false);
                _free.Push(view);
            }
        }

        CardView CreateView()
        {
            var view = Object.Instantiate(_prefab, transform);
            view.gameObject.SetActive(false);
            return view;
        }
    }
}
