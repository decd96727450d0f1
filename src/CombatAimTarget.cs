/*
 * Supplies a world position to aim at on an object: the assigned transform if set, or else, when
 * the fallback is on, the head bone of a humanoid Animator on this object or its children. The
 * public property and TryGetPosition both re-resolve on every call, so later changes to the fields
 * take effect at once.
 */
using UnityEngine;

namespace Sytatia
{
    [DisallowMultipleComponent]
    public sealed class CombatAimTarget : MonoBehaviour
    {
        [Tooltip("Preferred target point, normally the actor's head or weak point.")]
        [SerializeField] private Transform aimPoint;
        [Tooltip("When Aim Point is empty, use the Head bone from a humanoid Animator if available.")]
        [SerializeField] private bool useHumanoidHeadFallback = true;
        [SerializeField] private Animator humanoidAnimator;

        public Transform AimPoint => ResolveAimPoint();

        public bool TryGetPosition(out Vector3 position)
        {
            Transform resolvedAimPoint = ResolveAimPoint();
            if (resolvedAimPoint == null)
            {
                position = default;
                return false;
            }

            position = resolvedAimPoint.position;
            return true;
        }

        private Transform ResolveAimPoint()
        {
            if (aimPoint != null)
                return aimPoint;

            if (!useHumanoidHeadFallback)
                return null;

            // The Animator found here is stored in the serialized field, so the child search
            // repeats only until one is found.
            if (humanoidAnimator == null)
                humanoidAnimator = GetComponentInChildren<Animator>();

            if (humanoidAnimator == null || !humanoidAnimator.isHuman)
                return null;

            return humanoidAnimator.GetBoneTransform(HumanBodyBones.Head);
        }

        private void OnDrawGizmosSelected()
        {
            Transform resolvedAimPoint = ResolveAimPoint();
            if (resolvedAimPoint == null) return;

            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(resolvedAimPoint.position, 0.12f);
        }
    }
}
