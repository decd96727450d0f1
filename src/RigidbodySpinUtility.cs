/*
 * Produces a random angular velocity about a random axis, scaled down by the body's mass, and can
 * write it straight onto a Rigidbody, replacing its current spin.
 */
using UnityEngine;

namespace Sytatia
{
    public static class RigidbodySpinUtility
    {
        public static Vector3 GetMassWeightedRandomSpin(
            Rigidbody body,
            float minimumSpin,
            float maximumSpin)
        {
            minimumSpin = Mathf.Max(0f, minimumSpin);
            maximumSpin = Mathf.Max(minimumSpin, maximumSpin);

            // Negative bounds become 0 and a maximum below the minimum is raised to it; a null
            // body or a zero range gives no spin.
            if (body == null || maximumSpin <= Mathf.Epsilon)
                return Vector3.zero;

            // Divide by mass so heavier bodies spin more slowly than light ones.
            float massScale = 1f / Mathf.Max(1f, body.mass);
            // Masses at or below 1 are not scaled; mass 4 with a range of 2 to 6 gives a speed
            // between 0.5 and 1.5.
            return Random.onUnitSphere *
                   Random.Range(minimumSpin, maximumSpin) *
                   massScale;
        }

        public static void ApplyMassWeightedRandomSpin(
            Rigidbody body,
            float minimumSpin,
            float maximumSpin)
        {
            if (body == null)
                return;

            body.angularVelocity = GetMassWeightedRandomSpin(
                body,
                minimumSpin,
                maximumSpin);
        }
    }
}
