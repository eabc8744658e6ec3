/*
 * Stand-in for the Unity engine: Animator and its controller as inert value stores. Nothing is
 * animated: parameters, triggers, layer weights and the current state of each layer are kept as
 * set and read back. A controller's layers and clips (name and length) are lists the start sets;
 * each layer starts in the controller's default state until Play switches it.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, int> _states = new Dictionary<int, int>();

        /// <summary>A stable hash of a parameter or state name (FNV-1a over the characters).</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        public void SetFloat(int id, float value) => _floats[id] = value;
        public float GetFloat(int id) => _floats.TryGetValue(id, out float value) ? value : 0f;

        // Триггер — это bool, который машина состояний сбросила бы сама; здесь он держится до ResetTrigger.
        public void SetTrigger(int id) => _bools[id] = true;
        public void ResetTrigger(int id) => _bools[id] = false;
        public bool GetBool(int id) => _bools.TryGetValue(id, out bool value) && value;

        /// <summary>The base layer weighs 1 and every other layer 0 until set.</summary>
        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex)
            => _layerWeights.TryGetValue(layerIndex, out float weight) ? weight : layerIndex == 0 ? 1f : 0f;

        public int GetLayerIndex(string layerName)
            => runtimeAnimatorController != null ? System.Array.IndexOf(runtimeAnimatorController.layers, layerName) : -1;

        /// <summary>Switches the layer to the state at once (layer -1 is the base layer).</summary>
        public void Play(string stateName, int layer = -1) => _states[layer < 0 ? 0 : layer] = StringToHash(stateName);

        /// <summary>No transition is played: the layer switches to the state at once.</summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1)
            => Play(stateName, layer);

        public bool IsInTransition(int layerIndex) => false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo
            {
                shortNameHash = _states.TryGetValue(layerIndex, out int hash) ? hash
                    : runtimeAnimatorController != null && runtimeAnimatorController.defaultState != null
                        ? StringToHash(runtimeAnimatorController.defaultState) : 0,
            };
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>Layer names in index order, the base layer first.</summary>
        public string[] layers = new string[0];
        public AnimationClip[] animationClips = new AnimationClip[0];
        /// <summary>The state every layer is in before Play.</summary>
        public string defaultState;
    }

    public class AnimationClip : Object
    {
        /// <summary>Seconds.</summary>
        public float length;
    }
}
