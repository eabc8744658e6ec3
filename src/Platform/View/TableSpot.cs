/*
 * Keeps one static "current" table spot, the one enabled most recently, and raises Changed
 * whenever it is replaced or cleared. ToWorld maps a pose given relative to the spot into world
 * space, and TableSpotFollower subscribes to Changed so it can re-place itself.
 */
using UnityEngine;

namespace Platform.View
{
    /// <summary>
    /// Место стола в сцене. Действует последнее включённое место; объекты, которые
    /// за ним следуют, ставятся относительно него.
    /// </summary>
    [SelectionBase]
    public sealed class TableSpot : MonoBehaviour
    {
        private static TableSpot _current;

        public static event System.Action Changed;

        private void OnEnable()
        {
            _current = this;
            Changed?.Invoke();
        }

        private void OnDisable()
        {
            // Disabling a spot that is not current changes nothing. Disabling the current one
            // leaves no spot at all, even if an older spot is still enabled, until another spot is
            // enabled again.
            if (_current != this)
            {
                return;
            }

            _current = null;
            Changed?.Invoke();
        }

        /// <summary>
        /// Переводит позу из системы места в мировую; без места поза возвращается как есть.
        /// </summary>
        public static Pose ToWorld(Pose local)
        {
            if (_current == null)
            {
                return local;
            }

            Transform spot = _current.transform;
            // Example: a spot at (1,0,0) turned 90° about Y maps local (0,0,1) to (1,0,0)+(1,0,0)
            // = (2,0,0), and the local rotation is turned by the same 90°.
            return Compose(new Pose(spot.position, spot.rotation), local);
        }

        /// <summary>
        /// Складывает позу места и позу относительно него.
        /// </summary>
        public static Pose Compose(Pose spot, Pose local) => new Pose(
            spot.position + spot.rotation * local.position,
            spot.rotation * local.rotation);
    }
}
