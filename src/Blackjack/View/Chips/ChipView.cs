using UnityEngine;

namespace Blackjack.View.Chips
{
    /// <summary>
    /// Фишка стопки: цвет по номиналу задаётся блоком свойств материала,
    /// без копии материала на каждую фишку.
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public sealed class ChipView : MonoBehaviour
    {
        /// <summary>
        /// Property id is looked up once and shared by all chips.
        /// </summary>
        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        /// <summary>
        /// One block shared by every chip; safe to reuse because each call reads, sets and writes
        /// it back at once.
        /// </summary>
        private static MaterialPropertyBlock _block;

        private Renderer _renderer;

        /// <summary>Номинал, заданный фишке последним.</summary>
        public int Denomination { get; private set; }

        /// <summary>Задаёт номинал и цвет фишки.</summary>
        public void SetDenomination(int denomination, Color color)
        {
            Denomination = denomination;

            if (_renderer == null)
            {
                _renderer = GetComponent<Renderer>();
            }

            if (_block == null)
            {
                _block = new MaterialPropertyBlock();
            }

            // Existing block values are read first so other per-renderer overrides survive the
            // color change.
            _renderer.GetPropertyBlock(_block);
            _block.SetColor(BaseColorId, color);
            _renderer.SetPropertyBlock(_block);
        }
    }
}
