/*
 * Tints every renderer of a figure through a property block, so the shared material stays as it is.
 */
using UnityEngine;

namespace Blackjack.View.Table
{
    public static class FigureTint
    {
        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

        /// <summary>Colours the figure and its children; a missing figure is left alone.</summary>
        public static void Apply(Transform figure, Color color)
        {
            if (figure == null)
                return;

            var block = new MaterialPropertyBlock();
            foreach (Renderer renderer in figure.GetComponentsInChildren<Renderer>(true))
            {
                renderer.GetPropertyBlock(block);
                block.SetColor(BaseColorId, color);
                renderer.SetPropertyBlock(block);
            }
        }
    }
}
