/*
 * Switches shadow casting off on a fixed list of renderers, once in Awake and again whenever
 * ExcludeFromShadows is called, for example after those renderers were changed elsewhere.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Platform.View
{
    /// <summary>
    /// Выключает отбрасывание теней у заданных рендереров.
    /// </summary>
    public sealed class RealtimeShadowExclusion : MonoBehaviour
    {
        [Tooltip("Рендереры, которые в игре не отбрасывают тень реального времени.")]
        [SerializeField] private Renderer[] _renderers = new Renderer[0];

        private void Awake() => ExcludeFromShadows();

        /// <summary>
        /// Выключает тени у всех заданных рендереров; можно вызвать повторно.
        /// </summary>
        public void ExcludeFromShadows()
        {
            foreach (Renderer renderer in _renderers)
            {
                renderer.shadowCastingMode = ShadowCastingMode.Off;
            }
        }
    }
}
