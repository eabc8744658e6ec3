/*
 * Each frame after animation, moves the view node to its head mount plus a small push along the
 * node's own forward, so the camera hanging behind it follows the head.
 */
using UnityEngine;

namespace Platform.View.Avatars
{
    /// <summary>
    /// Держит узел обзора на креплении головы, вынесенным вперёд по взгляду.
    /// </summary>
    public sealed class HeadMountedEye : MonoBehaviour
    {
        [Tooltip("Крепление на голове: ездит вместе с анимацией.")]
        [SerializeField] Transform _mount;
        [Tooltip("Узел наклона взгляда, за которым висит камера.")]
        [SerializeField] Transform _eye;
        [Tooltip("Вынос вперёд от глаз, чтобы череп не лез в кадр.")]
        [SerializeField] float _forward = 0.06f;

        void Awake()
        {
            if (_mount == null || _eye == null)
            {
                Debug.LogError("HeadMountedEye: не задано крепление или узел обзора, камера отвяжется от головы.", this);
            }
        }

        void LateUpdate()
        {
            if (_mount == null || _eye == null)
            {
                return;
            }

            // The node's own forward is used, so pitching the node swings the push up or down with
            // the gaze.
            _eye.position = EyePlacement.Resolve(_mount.position, _eye.forward, _forward);
        }
    }
}
