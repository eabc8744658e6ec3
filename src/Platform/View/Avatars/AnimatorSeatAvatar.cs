/*
 * Plays seat gestures by firing the matching trigger on this object's Animator. Trigger names are
 * hashed once into static fields, and Play maps the gesture to its hash. The Animator is fetched
 * on first use rather than in Awake.
 */
using UnityEngine;

#nullable enable

namespace Platform.View.Avatars
{
    /// <summary>
    /// Аватар на Animator'е: каждый жест — триггер машины состояний.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public sealed partial class AnimatorSeatAvatar : MonoBehaviour, ISeatAvatar
    {
        static readonly int CheerTrigger = Animator.StringToHash("Cheer");
        static readonly int SlamTrigger = Animator.StringToHash("Slam");
        static readonly int ClapTrigger = Animator.StringToHash("Clap");
        static readonly int BitoTrigger = Animator.StringToHash("Bito");
        static readonly int NoseTrigger = Animator.StringToHash("Nos");
        static readonly int PistolTrigger = Animator.StringToHash("Pistol");
        static readonly int MiddleFingerTrigger = Animator.StringToHash("MiddleFinger");
        static readonly int MiddleFingerToAllTrigger = Animator.StringToHash("MiddleFingerToAll");

        Animator? _animator;

        public void Play(SeatGesture gesture)
        {
            var trigger = GetTrigger(gesture);
            // Zero marks a gesture with no trigger. Such a gesture is ignored, and the Animator is
            // not even looked up.
            if (trigger == 0)
            {
                return;
            }

            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            _animator.SetTrigger(trigger);
        }

        private static int GetTrigger(SeatGesture gesture)
        {
            // Any other SeatGesture value goes to the Blackjack set (AnimatorSeatAvatar.BlackjackGestures.cs).
            return gesture switch
            {
                SeatGesture.Cheer => CheerTrigger,
                SeatGesture.SlamTable => SlamTrigger,
                SeatGesture.Clap => ClapTrigger,
                SeatGesture.Bito => BitoTrigger,
                SeatGesture.Nose => NoseTrigger,
                SeatGesture.Pistol => PistolTrigger,
                SeatGesture.MiddleFinger => MiddleFingerTrigger,
                SeatGesture.MiddleFingerToAll => MiddleFingerToAllTrigger,

                _ => BlackjackTrigger(gesture),
            };
        }
    }
}
