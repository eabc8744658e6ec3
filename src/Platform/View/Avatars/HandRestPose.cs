/*
 * Fades in a rig layer that lays the left hand on the table while the Animator's base layer sits
 * in its Idle state, and fades it out otherwise. Update moves the weight each frame at a rate set
 * by _fadeSeconds.
 */
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace Platform.View.Avatars
{
    /// <summary>
    /// Кладёт левую кисть на стол, пока аниматор стоит в состоянии покоя без перехода.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public sealed class HandRestPose : MonoBehaviour
    {
        static readonly int IdleState = Animator.StringToHash("Idle");

        [Tooltip("Слой рига, который кладёт левую кисть на стол.")]
        [SerializeField] Rig _rig;
        [Tooltip("За сколько секунд кисть уходит со стола и возвращается.")]
        [SerializeField, Min(0.01f)] float _fadeSeconds = 0.25f;

        Animator _animator;

        void Awake()
        {
            _animator = GetComponent<Animator>();
            if (_rig == null)
            {
                Debug.LogError("HandRestPose: не задан слой рига — кисть останется поднятой.", this);
            }
        }

        void Update()
        {
            if (_rig != null)
            {
                MoveWeight(Time.deltaTime);
            }
        }

        void MoveWeight(float deltaTime)
        {
            var target = IsResting() ? 1f : 0f;
            // With 0.25 s the weight goes from zero to one in a quarter second.
            _rig.weight = Mathf.MoveTowards(_rig.weight, target, deltaTime / _fadeSeconds);
        }

        bool IsResting()
        {
            // During any transition, even one into Idle, the hand lifts. Only the short name is
            // compared.
            return !_animator.IsInTransition(0)
                && _animator.GetCurrentAnimatorStateInfo(0).shortNameHash == IdleState;
        }
    }
}
