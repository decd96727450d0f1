/*
 * Steers a non-kinematic Rigidbody along a quadratic Bezier arc from its center of mass to a fixed
 * target point at constant speed. Launch finds or adds the component and calls BeginFlight, which
 * builds the curve and turns gravity off. Each FixedUpdate then advances progress by elapsed time
 * and points the velocity at the next curve point, rather than moving the body directly. The
 * flight ends when progress reaches 1 or at the first collision. Gravity is then set to the
 * requested value, not to its value before launch, and the last velocity is left as is.
 */
using UnityEngine;

namespace Sytatia
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    public sealed class CurvedRigidbodyFlight : MonoBehaviour
    {
        private const int ArcLengthSamples = 12;

        private Rigidbody body;
        private Vector3 start;
        private Vector3 control;
        private Vector3 end;
        private float speed;
        private float approximateArcLength;
        private float progress;
        private float ignoreCollisionsAtFixedTime = -1f;
        private bool enableGravityAfterFlight;
        private bool flightActive;

        public static bool Launch(
            Rigidbody body,
            Vector3 capturedTargetPosition,
            float speed,
            float arcHeight,
            bool ignoreCurrentCollision = false,
            bool enableGravityAfterFlight = true)
        {
            // Fails with no side effects for a missing or kinematic body or a speed of zero or
            // less; a second launch reuses the existing component and restarts from the body's
            // current position.
            if (body == null || body.isKinematic || speed <= Mathf.Epsilon)
                return false;

            CurvedRigidbodyFlight flight = body.GetComponent<CurvedRigidbodyFlight>();
            if (flight == null)
                flight = body.gameObject.AddComponent<CurvedRigidbodyFlight>();

            flight.BeginFlight(
                body,
                capturedTargetPosition,
                speed,
                arcHeight,
                ignoreCurrentCollision,
                enableGravityAfterFlight);
            return true;
        }

        private void BeginFlight(
            Rigidbody flightBody,
            Vector3 capturedTargetPosition,
            float flightSpeed,
            float arcHeight,
            bool ignoreCurrentCollision,
            bool shouldEnableGravityAfterFlight)
        {
            // Ends a flight still in progress, so its gravity setting is applied before the new
            // flight overwrites the fields.
            if (flightActive)
                RestorePhysicsSettings();

            body = flightBody;
            start = body.worldCenterOfMass;
            end = capturedTargetPosition;
            speed = Mathf.Max(0f, flightSpeed);
            progress = 0f;

            Vector3 direction = end - start;
            Vector3 forward = direction.sqrMagnitude > Mathf.Epsilon
                ? direction.normalized
                : transform.forward;

            Vector3 arcDirection = Vector3.ProjectOnPlane(Vector3.up, forward);
            if (arcDirection.sqrMagnitude <= Mathf.Epsilon)
            {
                arcDirection = Vector3.Cross(forward, Vector3.right);
                if (arcDirection.sqrMagnitude <= Mathf.Epsilon)
                    arcDirection = Vector3.Cross(forward, Vector3.forward);
            }

            arcDirection.Normalize();
            // A quadratic curve at t = 0.5 sits halfway between the chord midpoint and the control
            // point, so doubling puts the apex at arcHeight: with arcHeight 2 the control point is
            // 4 units off the midpoint and the arc peaks 2 units off it.
            control = Vector3.Lerp(start, end, 0.5f) + arcDirection * Mathf.Max(0f, arcHeight) * 2f;
            approximateArcLength = CalculateApproximateArcLength();
            enableGravityAfterFlight = shouldEnableGravityAfterFlight;
            body.useGravity = false;
            flightActive = true;
            enabled = true;
            ignoreCollisionsAtFixedTime = ignoreCurrentCollision ? Time.fixedTime : -1f;
            // Aims the body at the first step's point right away, so it is already moving along
            // the curve before the next FixedUpdate runs.
            SetVelocityTowardProgress(Mathf.Min(1f, speed * Time.fixedDeltaTime / approximateArcLength));
        }

        private void FixedUpdate()
        {
            if (!flightActive || body == null)
                return;

            body.useGravity = false;

            // Progress follows elapsed time along the sampled length, not the body's real
            // position: speed 20, a 0.02 s step and length 10 give 0.04 per step, so the flight
            // ends after 25 steps.
            float progressStep = speed * Time.fixedDeltaTime / approximateArcLength;
            float nextProgress = Mathf.Min(1f, progress + progressStep);
            SetVelocityTowardProgress(nextProgress);
            progress = nextProgress;

            if (progress >= 1f)
                StopFlight();
        }

        private void SetVelocityTowardProgress(float targetProgress)
        {
            Vector3 targetPoint = EvaluateCurve(targetProgress);
            Vector3 direction = targetPoint - body.worldCenterOfMass;

            if (direction.sqrMagnitude <= Mathf.Epsilon)
                direction = EvaluateCurveTangent(targetProgress);

            if (direction.sqrMagnitude > Mathf.Epsilon)
                body.linearVelocity = direction.normalized * speed;
        }

        private Vector3 EvaluateCurve(float value)
        {
            value = Mathf.Clamp01(value);
            float inverse = 1f - value;
            return inverse * inverse * start + 2f * inverse * value * control + value * value * end;
        }

        private Vector3 EvaluateCurveTangent(float value)
        {
            value = Mathf.Clamp01(value);
            return 2f * (1f - value) * (control - start) + 2f * value * (end - control);
        }

        private float CalculateApproximateArcLength()
        {
            float length = 0f;
            Vector3 previous = start;

            for (int step = 1; step <= ArcLengthSamples; step++)
            {
                Vector3 current = EvaluateCurve(step / (float)ArcLengthSamples);
                length += Vector3.Distance(previous, current);
                previous = current;
            }

            // The 0.01 floor keeps the progress step finite when start and end coincide.
            return Mathf.Max(length, 0.01f);
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!flightActive)
                return;

            // Collisions reported while the fixed time still equals the launch's fixed time are
            // skipped, so a body launched while touching something is not stopped at once.
            if (ignoreCollisionsAtFixedTime >= 0f &&
                Mathf.Approximately(Time.fixedTime, ignoreCollisionsAtFixedTime))
            {
                return;
            }

            StopFlight();
        }

        private void StopFlight()
        {
            if (!flightActive)
                return;

            RestorePhysicsSettings();
            flightActive = false;
            enabled = false;
        }

        public void CancelFlight()
        {
            StopFlight();
        }

        private void RestorePhysicsSettings()
        {
            if (body != null)
                body.useGravity = enableGravityAfterFlight;
        }

        private void OnDisable()
        {
            if (!flightActive)
                return;

            RestorePhysicsSettings();
            flightActive = false;
        }
    }
}
