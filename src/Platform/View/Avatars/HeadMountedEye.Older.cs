using UnityEngine;

namespace Platform.View.Avatars
{
    // Держит узел обзора у кости головы.
    //
    // Положение считается в LateUpdate, когда аниматор уже выставил кости,
    // без смены родителя у узла.
    public sealed class HeadMountedEye : MonoBehaviour
    {
        [Tooltip("Крепление на голове: ездит вместе с анимацией.")]
        [SerializeField] private Transform _mount;

        [Tooltip("Узел наклона взгляда, за которым висит камера.")]
        [SerializeField] private Transform _eye;

        [Tooltip("Вынос вперёд от глаз, чтобы череп не лез в кадр.")]
        [SerializeField] private float _forward = .06f;

        private void Awake()
        {
            if (_mount == null || _eye == null)
                Debug.LogError("HeadMountedEye: не задано крепление или узел обзора, "
                    + "камера отвяжется от головы.", this);
        }

        /// <summary>
        /// This must run after animation has posed the head bone, otherwise the camera lags one
        /// frame behind the head.
        /// </summary>
        private void LateUpdate()
        {
            if (_mount == null || _eye == null)
                return;

            // Pushing the eye along its own forward keeps the offset in line with the pitch, so
            // the skull stays out of view at any tilt.
            _eye.position = EyePlacement.Resolve(_mount.position, _eye.forward, _forward);
        }
    }
}
