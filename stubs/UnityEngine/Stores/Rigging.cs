/*
 * Stand-in for the Unity engine: the Animation Rigging package's components as inert value
 * stores. No constraint is solved; weights and the data each constraint holds are kept as set.
 */
using System.Collections.Generic;

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        public float weight = 1f;
    }

    [System.Serializable]
    public class RigLayer
    {
        public Rig rig;
        public bool active;

        public RigLayer(Rig rig, bool active = true) { this.rig = rig; this.active = active; }
    }

    public class RigBuilder : MonoBehaviour
    {
        public List<RigLayer> layers = new List<RigLayer>();

        /// <summary>There is no graph to build.</summary>
        public bool Build() => true;
    }

    public struct MultiAimConstraintData
    {
        public Transform constrainedObject;
    }

    public class MultiAimConstraint : MonoBehaviour
    {
        public float weight = 1f;
        public MultiAimConstraintData data;
    }

    public struct TwoBoneIKConstraintData
    {
        public Transform root;
        public Transform mid;
        public Transform tip;
        public Transform target;
        public Transform hint;
        public float targetPositionWeight;
        public float targetRotationWeight;
        public float hintWeight;
    }

    public class TwoBoneIKConstraint : MonoBehaviour
    {
        public TwoBoneIKConstraintData data;
    }

    public struct OverrideTransformData
    {
        public enum Space { World, Local, Pivot }

        public Transform constrainedObject;
        public Transform sourceObject;
        public Space space;
        public float positionWeight;
        public float rotationWeight;
    }

    public class OverrideTransform : MonoBehaviour
    {
        public OverrideTransformData data;
    }
}
