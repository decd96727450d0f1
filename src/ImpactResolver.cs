/*
 * Delivers a hit's impulse. A near-zero impulse is ignored. An IImpactReceiver on the collider or
 * its parents takes it when present; otherwise it is pushed into a non-kinematic attached
 * Rigidbody at the hit point, so an off-center hit also adds spin.
 */
using UnityEngine;

namespace Sytatia
{
    public static class ImpactResolver
    {
        public static bool TryApplyImpact(Collider hitCollider, DamageInfo impact)
        {
            if (hitCollider == null || impact.Impulse.sqrMagnitude <= Mathf.Epsilon)
                return false;

            IImpactReceiver receiver = hitCollider.GetComponentInParent<IImpactReceiver>();
            if (receiver != null)
            {
                receiver.ReceiveImpact(impact);
                return true;
            }

            Rigidbody body = hitCollider.attachedRigidbody;
            if (body == null || body.isKinematic)
                return false;

            body.AddForceAtPosition(impact.Impulse, impact.Point, ForceMode.Impulse);
            return true;
        }
    }
}
