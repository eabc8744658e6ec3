using System;

namespace Platform.View.Viewpoints
{
    /// <summary>
    /// Общее состояние осмотра сцены: стоит ли ракурс, сколько точек доступно,
    /// и просьба закрыть ракурс.
    /// </summary>
    public static class ViewpointTour
    {
        /// <summary>
        /// Срабатывает, когда ракурс закрылся.
        /// </summary>
        public static event Action Ended;

        /// <summary>
        /// Просьба закрыть ракурс: её слушает хост осмотра.
        /// </summary>
        internal static event Action StopRequested;

        /// <summary>
        /// Стоит ли сейчас ракурс.
        /// </summary>
        public static bool IsActive { get; private set; }

        /// <summary>
        /// Сколько ракурсов доступно по клавишам; 0 — ракурсов нет.
        /// </summary>
        public static int PointCount { get; internal set; }

        public static void RequestStop()
        {
            // With no host listening, the request does nothing.
            StopRequested?.Invoke();
        }

        internal static void SetActive(bool active)
        {
            // Repeated calls are ignored, so Ended fires once for each close and never on opening.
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
