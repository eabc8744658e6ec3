/*
 * Shared static state for viewpoint mode: ClubViewpoints alone sets IsActive and PointCount,
 * FlyCamera and LobbyHud read them, and RequestStop lets other code ask the viewpoint owner to
 * leave without a reference to it.
 */
namespace Platform.View.Viewpoints
{
    /// <summary>
    /// Общий для сцены признак режима ракурсов: облёт камеры уступает ему управление,
    /// пока игрок осматривается.
    /// </summary>
    public static class ViewpointTour
    {
        public static bool IsActive { get; private set; }

        /// <summary>Сколько ракурсов доступно с клавиатуры: для подсказки в лобби.</summary>
        public static int PointCount { get; internal set; }

        /// <summary>
        /// Срабатывает, когда режим ракурсов выключается.
        /// </summary>
        public static event System.Action Ended;

        /// <summary>Просьба выйти из ракурса к тому, кто им управляет.</summary>
        internal static event System.Action StopRequested;

        /// <summary>Просит выйти из ракурса, если он включён.</summary>
        public static void RequestStop() => StopRequested?.Invoke();

        /// <summary>
        /// Only a real change is applied, and Ended fires only on a switch from on to off, so
        /// repeated SetActive(false) calls raise it once.
        /// </summary>
        internal static void SetActive(bool active)
        {
            if (IsActive == active)
            {
                return;
            }

            IsActive = active;
            if (!active)
            {
                Ended?.Invoke();
            }
        }
    }
}
