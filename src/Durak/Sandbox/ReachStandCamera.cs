/*
 * Puts the camera it sits on at the stand's chosen point of view every LateUpdate: in the figure's
 * eyes looking at the table, beside the figure, across the table facing it, or in front of its
 * face. The points are offsets in the figure's axes, so the views follow the figure.
 */
using UnityEngine;

namespace Durak.Sandbox
{
    /// <summary>Камера стенда: смотрит на руку персонажа с выбранной стороны.</summary>
    [RequireComponent(typeof(Camera))]
    public sealed class ReachStandCamera : MonoBehaviour
    {
        /// <summary>Beside the figure on its right, at head height, a little in front of it.</summary>
        private static readonly Vector3 SideOffset = new Vector3(1.1f, 1.3f, 0.35f);
        /// <summary>Across the table, facing the figure.</summary>
        private static readonly Vector3 OppositeOffset = new Vector3(0f, 1.4f, 1.9f);
        private const float FaceDistance = 0.45f;

        [SerializeField] private Transform _figure;
        [SerializeField] private Transform _eyes;
        [Tooltip("Центр стола на высоте сукна.")]
        [SerializeField] private Transform _table;

        public ReachView View { get; set; }

        private void LateUpdate()
        {
            Vector3 eyes = _eyes.position;
            Vector3 table = _table.position;
            // Each view is a point to stand at and a point to look at.
            (Vector3 from, Vector3 to) = View switch
            {
                ReachView.Eyes => (eyes, table),
                ReachView.Side => (_figure.TransformPoint(SideOffset), (eyes + table) / 2f),
                ReachView.Opposite => (_figure.TransformPoint(OppositeOffset), eyes),
                _ => (eyes + _figure.forward * FaceDistance, eyes),
            };
            transform.SetPositionAndRotation(from, Quaternion.LookRotation(to - from));
        }
    }
}
