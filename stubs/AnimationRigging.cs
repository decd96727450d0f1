// Stand-in for the Unity engine: Animation Rigging's rig and two-bone IK constraint, holding their weights.

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        private float rigWeight = 1f;

        public float weight
        {
            get => rigWeight;
            set => rigWeight = Mathf.Clamp01(value);
        }
    }

    public class TwoBoneIKConstraint : MonoBehaviour
    {
        private float constraintWeight = 1f;

        public float weight
        {
            get => constraintWeight;
            set => constraintWeight = Mathf.Clamp01(value);
        }
    }
}
