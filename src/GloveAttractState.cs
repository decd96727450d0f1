/*
 * Pulls the detected object into the glove along a curved path, then hands off to holding, a bat
 * launch or unequipping. Entering takes the detected object as the held one and cancels any curved
 * flight. If it has a rigidbody and a rest point exists, entering switches off gravity, builds the
 * arc and gives the body its launch velocity. Each physics step advances progress along the arc
 * and steers the body toward that arc point with clamped acceleration, while secondary objects are
 * pulled to the rest point. Each frame checks for loss, a perfect-parry bat hit or arrival.
 * Exiting restores the body's saved settings and settles the secondary objects.
 */
using UnityEngine;

namespace Sytatia
{
    public class GloveAttractState : GloveBaseState
    {
        private Rigidbody attractedBody;
        private Breakable attractedBreakable;
        /// <summary>
        /// Path data built by InitializePath. The start stays fixed, but the end is re-read from
        /// restPos every step, so the arc follows a moving rest point.
        /// </summary>
        private Vector3 pathStart;
        private Vector3 arcDirection;
        private float arcHeight;
        private float pathDistance;
        /// <summary>
        /// Normalized position along the arc, from 0 at pathStart to 1 at the rest point; it only
        /// moves forward.
        /// </summary>
        private float pathProgress;
        /// <summary>
        /// Speed the body is steered toward. It is carried between steps so MoveTowards can ease it
        /// toward the distance-based ceiling.
        /// </summary>
        private float currentTargetVelocity;
        private bool originalUseGravity;
        /// <summary>
        /// Set only when gravity and interpolation were overridden, so ExitState restores values
        /// only when they were saved.
        /// </summary>
        private bool gravityOverrideActive;
        private RigidbodyInterpolation originalInterpolation;

        public GloveAttractState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory) 
            : base(currentContext, gloveStateFactory) 
        {}

        public override void EnterState()
        {
            // Reset on every entry so a stale true from an earlier attract cannot restore values
            // that were not saved this time.
            gravityOverrideActive = false;
            Ctx.PlayGloveAnimation(Ctx.attractHash);

            Ctx.heldObject = Ctx.detectedObject;
            attractedBreakable = Ctx.heldObject != null ? Ctx.heldObject.GetComponent<Breakable>() : null;
            if (Ctx.heldObject != null)
                Ctx.heldObject.GetComponent<SharpObjectEmbedding>()?.PrepareForAttraction(Ctx);
            Ctx.IgnoreHeldObjectPlayerCollisions();

            // Cancel any remaining flight — the glove takes over from here
            CurvedRigidbodyFlight flight = Ctx.heldObject != null
                ? Ctx.heldObject.GetComponent<CurvedRigidbodyFlight>()
                : null;
            if (flight != null)
                flight.CancelFlight();

            attractedBody = Ctx.heldObject != null ? Ctx.heldObject.GetComponent<Rigidbody>() : null;

            // Without a body or rest point no path is set up. CheckSwitchStates then sees the
            // missing piece and switches to Unequipping on the next update.
            if (attractedBody != null && Ctx.restPos != null)
            {
                // Suppress gravity and smooth interpolation so the magnetic path is followed exactly.
                originalUseGravity = attractedBody.useGravity;
                originalInterpolation = attractedBody.interpolation;
                attractedBody.useGravity = false;
                attractedBody.interpolation = RigidbodyInterpolation.Interpolate;
                gravityOverrideActive = true;

                InitializePath();
                ApplyInitialVelocity();
            }
        }

        public override void UpdateState()
        {
            CheckSwitchStates();
        }

        public override void FixedUpdateState()
        {
            AttractObject();

            if (Ctx.restPos != null)
                Ctx.PullSecondaryObjects(Ctx.heldObject, Ctx.restPos.transform.position);
        }

        public override void ExitState()
        {
            if (attractedBody != null && gravityOverrideActive)
            {
                attractedBody.useGravity = originalUseGravity;
                attractedBody.interpolation = originalInterpolation;
            }

            Ctx.SettleSecondaryObjects();
        }

        public override void CheckSwitchStates()
        {
            // Any loss ends the attraction: no usable held object, no rigidbody, no rest point or
            // a broken breakable clears the held object and unequips.
            if (!Ctx.HasUsableHeldObject ||
                attractedBody == null ||
                Ctx.restPos == null ||
                (attractedBreakable != null && attractedBreakable.IsBroken))
            {
                Ctx.ClearLostHeldObject();
                SwitchState(Factory.Unequipping());
                return;
            }

            float distanceToRestPos = Vector3.Distance(
                attractedBody.position,
                Ctx.restPos.transform.position);

            // Checked before the rest distance, so when both distances are met during a perfect
            // parry the object is batted away instead of caught.
            if (Ctx.DualBladePerfectParryActive && distanceToRestPos <= Ctx.BaseballBatDistance)
            {
                Ctx.LaunchHeldObjectAsBaseball();
                SwitchState(Factory.Idle());
                return;
            }

            if (distanceToRestPos <= Ctx.RestDistance)
            {
                // Velocities are zeroed on arrival so the body does not carry its approach speed
                // into Hold. The glove shake is scaled by the body's mass.
                attractedBody.linearVelocity = Vector3.zero;
                attractedBody.angularVelocity = Vector3.zero;
                Ctx.ShakeGlove(attractedBody.mass);
                Ctx.PlayObjectCatchFovKick();
                SwitchState(Factory.Hold());
            }
        }

        public override void InitializeSubState()
        {

        }

        private void AttractObject()
        {
            if (attractedBody == null || Ctx.restPos == null)
                return;

            // Cruise is the lower of the two speeds, while ApplyInitialVelocity launches with the
            // higher, so a faster launch is eased down here. The closing minimum is capped so it
            // never exceeds cruise.
            float cruiseSpeed = Mathf.Min(Ctx.AttractionCruiseVelocity, Ctx.InitialAttractionVelocity);
            float closingMinimumSpeed = Mathf.Min(Ctx.MinimumAttractionVelocity, cruiseSpeed);
            float distanceToRestPos = Vector3.Distance(
                attractedBody.position,
                Ctx.restPos.transform.position);
            float distanceScale = GetDistanceVelocityScale(distanceToRestPos);
            // The speed ceiling falls from cruise to the minimum as the body nears the rest point.
            // Example: minimum 2, cruise 10, ramp distance 5 and 2 m left give scale 0.4 and a
            // ceiling of 5.2.
            float ceilingVelocity = Mathf.Lerp(
                closingMinimumSpeed,
                cruiseSpeed,
                distanceScale);

            // The target speed moves toward the ceiling by at most AttractionSlowdownRate per
            // second, so speed changes are gradual.
            currentTargetVelocity = Mathf.MoveTowards(
                currentTargetVelocity,
                ceilingVelocity,
                Ctx.AttractionSlowdownRate * Time.fixedDeltaTime);

            // Progress advances by the distance travelled over the straight-line length. Example:
            // 10 m/s with a 0.02 s step over 8 m adds 0.025 per step, and progress stops at 1.
            pathProgress = Mathf.MoveTowards(
                pathProgress,
                1f,
                currentTargetVelocity * Time.fixedDeltaTime / pathDistance);

            Vector3 pathTarget = Ctx.restPos.transform.position;
            Vector3 pathPoint = EvaluateArcPath(
                pathStart,
                pathTarget,
                arcDirection,
                arcHeight,
                Ctx.ArcPeakPosition,
                pathProgress);

            // The body is aimed at the arc point rather than the rest point. A zero delta gives
            // zero target velocity, so the body is steered to a stop.
            Vector3 currentTargetDelta = pathPoint - attractedBody.position;
            Vector3 targetVelocity = currentTargetDelta.sqrMagnitude > 0f
                ? currentTargetDelta.normalized * currentTargetVelocity
                : Vector3.zero;
            // This is the acceleration that would reach the target velocity within one step,
            // clamped to AttractionSteeringAcceleration. ForceMode.Acceleration ignores mass, so
            // heavy and light objects steer alike.
            Vector3 steeringAcceleration = (targetVelocity - attractedBody.linearVelocity) / Time.fixedDeltaTime;
            steeringAcceleration = Vector3.ClampMagnitude(steeringAcceleration, Ctx.AttractionSteeringAcceleration);

            attractedBody.AddForce(steeringAcceleration, ForceMode.Acceleration);
        }

        private void InitializePath()
        {
            pathStart = attractedBody.position;
            Vector3 straightDelta = Ctx.restPos.transform.position - pathStart;
            // Held at 0.01 or more so the progress step and straightDirection never divide by zero
            // when the object already sits on the rest point.
            pathDistance = Mathf.Max(straightDelta.magnitude, 0.01f);
            pathProgress = 0f;

            Vector3 straightDirection = straightDelta / pathDistance;
            // World up with its component along the travel direction removed, so the arc bulges
            // upward across the path. A vertical path normalizes to a zero vector and so gives a
            // straight line.
            arcDirection = Vector3.ProjectOnPlane(Vector3.up, straightDirection).normalized;
            // Height grows with distance within the configured bounds. The upper bound is raised
            // to at least the minimum so Clamp keeps a valid range. Example: 10 m at 0.2 per metre
            // gives 2, then clamped.
            arcHeight = Mathf.Clamp(
                pathDistance * Ctx.ArcHeightPerMeter,
                Ctx.MinimumArcHeight,
                Mathf.Max(Ctx.MinimumArcHeight, Ctx.MaximumArcHeight));
        }

        private void ApplyInitialVelocity()
        {
            float launchSpeed = Mathf.Max(
                Ctx.InitialAttractionVelocity,
                Ctx.AttractionCruiseVelocity);
            float closingMinimumSpeed = Mathf.Min(
                Ctx.MinimumAttractionVelocity,
                launchSpeed);

            currentTargetVelocity = Mathf.Lerp(
                closingMinimumSpeed,
                launchSpeed,
                GetDistanceVelocityScale(pathDistance));

            float previewDistance = currentTargetVelocity * Time.fixedDeltaTime;
            // Progress is set one step ahead and kept between 0.01 and 0.1. Example: 10 m/s with a
            // 0.02 s step over 8 m gives 0.025. The launch direction points at that arc point, so
            // the body leaves along the start of the curve.
            float previewProgress = Mathf.Clamp(previewDistance / pathDistance, 0.01f, 0.1f);
            pathProgress = previewProgress;

            Vector3 targetPoint = EvaluateArcPath(
                pathStart,
                Ctx.restPos.transform.position,
                arcDirection,
                arcHeight,
                Ctx.ArcPeakPosition,
                previewProgress);
            Vector3 initialDirection = (targetPoint - pathStart).normalized;

            // Existing motion is cleared first so the velocity change sets the launch velocity
            // exactly. The spin is random and weighted by mass.
            attractedBody.linearVelocity = Vector3.zero;
            attractedBody.angularVelocity = GetRandomAttractionSpin();
            attractedBody.AddForce(initialDirection * currentTargetVelocity, ForceMode.VelocityChange);
        }

        private float GetDistanceVelocityScale(float distance)
        {
            // Returns the fraction of full speed by distance: 0 at the rest point and 1 at or
            // beyond FullAttractionVelocityDistance. The 0.01 floor prevents division by zero.
            float rampDistance = Mathf.Max(Ctx.FullAttractionVelocityDistance, 0.01f);
            return Mathf.Clamp01(distance / rampDistance);
        }

        private Vector3 GetRandomAttractionSpin()
        {
            return RigidbodySpinUtility.GetMassWeightedRandomSpin(
                attractedBody,
                Ctx.MinimumAttractionSpin,
                Ctx.MaximumAttractionSpin);
        }

        private static Vector3 EvaluateArcPath(
            Vector3 start,
            Vector3 end,
            Vector3 arcDirection,
            float height,
            float peakPosition,
            float progress)
        {
            // Clamped so neither half of the curve has zero length, which would divide by zero
            // below.
            peakPosition = Mathf.Clamp(peakPosition, 0.05f, 0.95f);

            float arcOffsetCurve;

            // A sine on the way up and a cosine on the way down give an offset of 0 at both ends
            // and the full height at the peak. Example: peak 0.5 and progress 0.25 give t 0.5 and
            // an offset of about 0.71 of the height.
            if (progress <= peakPosition)
            {
                float t = progress / peakPosition;
                arcOffsetCurve = Mathf.Sin(t * Mathf.PI * 0.5f);
            }
            else
            {
                float t = (progress - peakPosition) / (1f - peakPosition);
                arcOffsetCurve = Mathf.Cos(t * Mathf.PI * 0.5f);
            }

            // The straight-line point plus the arc offset share one progress value, so at progress
            // 1 the path ends exactly at the rest point.
            return Vector3.Lerp(start, end, progress) + arcDirection * height * arcOffsetCurve;
        }
    }
}
