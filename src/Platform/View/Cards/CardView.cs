/*
 * Draws one card by pointing its shader at a region of an atlas and tinting it. SetCard and
 * ShowBack ask CardAtlas for a UV offset and write it to the renderer's property block, and
 * SetShade writes brightness, glow and outline width into a second property. All views share one
 * static property block, so each write first reads the renderer's current values back into it.
 * Without that read, setting the face would wipe the shade, and the other way round.
 */
using Platform.Cards;
using UnityEngine;

namespace Platform.View.Cards
{
    /// <summary>
    /// Одна рисованная карта. Лицо и рубашка берутся из атласа смещением UV
    /// через общий блок свойств материала.
    /// </summary>
    [RequireComponent(typeof(Renderer))]
    public sealed class CardView : MonoBehaviour
    {
        const int BackFace = 54;

        static MaterialPropertyBlock _sharedBlock;

        [SerializeField] Renderer _renderer;

        static readonly int FaceUvOffsetId = Shader.PropertyToID("_FaceUVOffset");
        static readonly int ShadeId = Shader.PropertyToID("_CardShade");
        static readonly Vector4 PlainShade = new Vector4(1f, 0f, 0f, 0f);

        /// <summary>
        /// Last shade written. A fresh view starts equal to the plain shade, so ClearShade on it
        /// writes nothing.
        /// </summary>
        Vector4 _shade = PlainShade;

        static MaterialPropertyBlock SharedBlock => _sharedBlock ??= new MaterialPropertyBlock();

        Renderer CardRenderer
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

        public void SetCard(Rank rank, Suit suit)
        {
            CardAtlas.GetFaceUvOffset(rank, suit, out var offsetU, out var offsetV);
            ApplyFaceOffset(offsetU, offsetV);
        }

        public void ShowBack()
        {
            // The back uses the index overload of the atlas lookup, with BackFace in place of a
            // rank and suit.
            CardAtlas.GetFaceUvOffset(BackFace, out var offsetU, out var offsetV);
            ApplyFaceOffset(offsetU, offsetV);
        }

        /// <summary>
        /// Яркость, свечение и ширина обводки в метрах ложатся в одно свойство
        /// шейдера; то же значение повторно не записывается.
        /// </summary>
        public void SetShade(float brightness, float glow, float outlineMeters)
        {
            // The fourth component stays zero, which matches PlainShade's w, so a cleared shade
            // compares equal.
            var shade = new Vector4(brightness, glow, outlineMeters);
            if (shade == _shade)
            {
                return;
            }

            _shade = shade;
            var cardRenderer = CardRenderer;
            cardRenderer.GetPropertyBlock(SharedBlock);
            SharedBlock.SetVector(ShadeId, shade);
            cardRenderer.SetPropertyBlock(SharedBlock);
        }

        public void ClearShade()
        {
            SetShade(PlainShade.x, PlainShade.y, PlainShade.z);
        }

        void ApplyFaceOffset(float offsetU, float offsetV)
        {
            var cardRenderer = CardRenderer;
            cardRenderer.GetPropertyBlock(SharedBlock);
            SharedBlock.SetVector(FaceUvOffsetId, new Vector4(offsetU, offsetV, 0f, 0f));
            cardRenderer.SetPropertyBlock(SharedBlock);
        }
    }
}
