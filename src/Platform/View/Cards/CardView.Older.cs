using Platform.Cards;
using UnityEngine;

namespace Platform.View.Cards
{
    /// <summary>
    /// Карта на столе: лицо и рубашка — кадры одного атласа (<see cref="CardAtlas"/>), нужный
    /// кадр выбирается смещением UV в блоке свойств материала (<see cref="MaterialPropertyBlock"/>).
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public sealed class CardView : MonoBehaviour
    {
        [SerializeField] private Renderer _renderer;

        // Один блок свойств на все карты: не заводить новый на каждую.
        private static MaterialPropertyBlock _sharedBlock;
        /// <summary>
        /// The property id is computed once for all cards.
        /// </summary>
        private static readonly int FaceUvOffsetId = Shader.PropertyToID("_FaceUVOffset");

        private static MaterialPropertyBlock SharedBlock => _sharedBlock ?? (_sharedBlock = new MaterialPropertyBlock());

        private Renderer CardRenderer
        {
            get
            {
                if (_renderer == null)
                {
                    _renderer = GetComponent<Renderer>();
                }
                return _renderer;
            }
        }

        /// <summary>Показать карту этого вида лицевой стороной.</summary>
        public void SetCard(Rank rank, Suit suit)
        {
            CardAtlas.GetFaceUvOffset(rank, suit, out float offsetU, out float offsetV);
            ApplyFaceOffset(offsetU, offsetV);
        }

        /// <summary>Показать рубашку: её кадр в атласе под номером 54.</summary>
        public void ShowBack()
        {
            CardAtlas.GetFaceUvOffset(54, out float offsetU, out float offsetV);
            ApplyFaceOffset(offsetU, offsetV);
        }

        private void ApplyFaceOffset(float offsetU, float offsetV)
        {
            Renderer renderer = CardRenderer;
            // Reading the renderer's current block first keeps its other per-renderer values. The
            // shared block is only scratch space for building them.
            renderer.GetPropertyBlock(SharedBlock);
            SharedBlock.SetVector(FaceUvOffsetId, new Vector4(offsetU, offsetV, 0f, 0f));
            renderer.SetPropertyBlock(SharedBlock);
        }
    }
}
