using UnityEngine;

namespace Platform.View.Avatars
{
    /// <summary>
    /// Игрок за столом: жесты проигрываются триггерами <see cref="Animator"/>. Жест без
    /// своего триггера не проигрывается.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public sealed class AnimatorSeatAvatar : MonoBehaviour, ISeatAvatar
    {
        private static readonly int TapTableTrigger = Animator.StringToHash("OneMoreCard");
        private static readonly int WaveOffTrigger = Animator.StringToHash("Avoid");
        private static readonly int CheerTrigger = Animator.StringToHash("BigCheering");
        private static readonly int DespairTrigger = Animator.StringToHash("BigLose");

        private Animator _animator;

        public void Play(SeatGesture gesture)
        {
            int trigger = GetTrigger(gesture);
            // 0 marks a gesture with no trigger. Such gestures do nothing, and the Animator is not
            // even looked up.
            if (trigger == 0)
            {
                return;
            }
            if (_animator == null)
            {
                // The Animator is fetched on first use. RequireComponent guarantees one is
                // present.
                _animator = GetComponent<Animator>();
            }
            _animator.SetTrigger(trigger);
        }

        // Для жеста без своего триггера возвращается 0.
        private static int GetTrigger(SeatGesture gesture)
        {
            switch (gesture)
            {
                case SeatGesture.TapTable: return TapTableTrigger;
                case SeatGesture.WaveOff: return WaveOffTrigger;
                case SeatGesture.Cheer: return CheerTrigger;
                case SeatGesture.Despair: return DespairTrigger;
                default: return 0;
            }
        }
    }
}
