using System.Collections.Generic;
using UnityEngine;

namespace Blackjack.View.Chips
{
    /// <summary>
    /// Пул фишек-объектов: даёт фишку и принимает все фишки обратно разом.
    /// Меш и материал задаёт сцена или префаб.
    /// </summary>
    public sealed class ChipPool : MonoBehaviour
    {
        /// <summary>
        /// Without both, Awake logs and skips prewarm; Take still builds chips on demand without a
        /// mesh or material.
        /// </summary>
        [SerializeField] private Mesh _mesh;
        [SerializeField] private Material _material;

        /// <summary>Масштаб фишки — сплющенного цилиндра.</summary>
        [SerializeField] private Vector3 _chipScale = new Vector3(0.04f, 0.0025f, 0.04f);

        /// <summary>
        /// Chips built up front so the first bets do not create objects mid-round.
        /// </summary>
        [SerializeField] private int _prewarmCount = 24;

        /// <summary>
        /// Each chip is in only one collection at a time: free or taken.
        /// </summary>
        private readonly Stack<ChipView> _free = new Stack<ChipView>();
        private readonly List<ChipView> _taken = new List<ChipView>();

        /// <summary>Фишек на руках.</summary>
        public int TakenCount => _taken.Count;

        /// <summary>Высота фишки по её масштабу.</summary>
        public float ChipHeight => _chipScale.y * 2f;

        /// <summary>Берёт фишку, активирует.</summary>
        public ChipView Take()
        {
            // An empty free stack grows the pool; chips are never destroyed, only reused.
            ChipView chip = _free.Count > 0 ? _free.Pop() : CreateChip();
            chip.gameObject.SetActive(true);
            _taken.Add(chip);
            return chip;
        }

        /// <summary>Возвращает все фишки разом и выключает их.</summary>
        public void ReturnAll()
        {
            // There is no single-chip return: every chip handed out comes back together.
            for (int i = 0; i < _taken.Count; i++)
            {
                _taken[i].gameObject.SetActive(false);
                _free.Push(_taken[i]);
            }

            _taken.Clear();
        }

        private void Awake()
        {
            if (_mesh == null || _material == null)
            {
                Debug.LogError("ChipPool: не задан меш или материал фишки, показывать ставку будет нечем.", this);
                return;
            }

            for (int i = 0; i < _prewarmCount; i++)
            {
                ChipView chip = CreateChip();
                chip.gameObject.SetActive(false);
                _free.Push(chip);
            }
        }

        /// <summary>Одна фишка-объект с мешем и материалом пула.</summary>
        private ChipView CreateChip()
        {
            GameObject chip = new GameObject("Chip");
            // Parented under the pool with false so the local scale set next is the chip's own.
            chip.transform.SetParent(transform, false);
            chip.transform.localScale = _chipScale;

            chip.AddComponent<MeshFilter>().sharedMesh = _mesh;
            chip.AddComponent<MeshRenderer>().sharedMaterial = _material;

            ChipView view = chip.AddComponent<ChipView>();
            chip.SetActive(false);
            return view;
        }
    }
}
