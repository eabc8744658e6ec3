using UnityEngine;

namespace Platform.View.Avatars
{
    /// <summary>
    /// Игрок за столом: жесты проигрываются триггерами <see cref="Animator"/>. Жест без
    /// своего триггера не проигрывается.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public sealed partial class AnimatorSeatAvatar : MonoBehaviour, ISeatAvatar
    {
        private static readonly int TapTableTrigger = Animator.StringToHash("OneMoreCard");
        private static readonly int WaveOffTrigger = Animator.StringToHash("Avoid");
        private static readonly int DespairTrigger = Animator.StringToHash("BigLose");

        // Для жеста без своего триггера возвращается 0.
        private static int BlackjackTrigger(SeatGesture gesture)
        {
            switch (gesture)
            {
                case SeatGesture.TapTable: return TapTableTrigger;
                case SeatGesture.WaveOff: return WaveOffTrigger;
                case SeatGesture.Despair: return DespairTrigger;
                default: return 0;
            }
        }
    }
}
