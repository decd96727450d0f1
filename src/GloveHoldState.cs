/*
 * Runs the glove state that carries a grabbed object at the hold point. On entry it reads the
 * object's optional GloveHoldProfile, stops the Rigidbody and makes it kinematic, records its
 * rotation relative to the hold point, attaches it to the glove and subscribes to its break event.
 * Each frame HoldObject eases the object toward the hold point with bob and spin, and then
 * transitions are checked. Exit and break both undo the hierarchy and physics changes, and a guard
 * flag restores the physics settings only once.
 */
using UnityEngine;

namespace Sytatia
{
    public class GloveHoldState : GloveBaseState
    {
        private Rigidbody heldBody;
        /// <summary>
        /// wasKinematic and originalInterpolation are the Rigidbody settings captured at entry and
        /// are meaningful only while controlsHeldBodyPhysics is true.
        /// </summary>
        private bool wasKinematic;
        private RigidbodyInterpolation originalInterpolation;
        private Breakable heldBreakable;
        /// <summary>
        /// Set when entry takes over the Rigidbody and cleared by the first restore, so an
        /// ExitState that follows a break does not apply the saved settings twice.
        /// </summary>
        private bool controlsHeldBodyPhysics;
        private GloveHoldProfile holdProfile;
        /// <summary>
        /// The held object's rotation in the hold point's frame; hasRotationOffset records whether
        /// it has been captured yet.
        /// </summary>
        private Quaternion rotationOffsetFromHoldPoint;
        private bool hasRotationOffset;
        private float accumulatedHoverSpin;
        private float bobPhase;
        /// <summary>
        /// Time.time up to which a perfect parry can still launch the held object as a baseball.
        /// </summary>
        private float baseballForgivenessEndTime;

        public GloveHoldState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory)
            : base(currentContext, gloveStateFactory)
        {
        }

        public override void EnterState()
        {
            heldBreakable = null;
            controlsHeldBodyPhysics = false;
            hasRotationOffset = false;
            accumulatedHoverSpin = 0f;
            bobPhase = 0f;
            // With a forgiveness duration of 0.2 and entry at time 10, the launch stays possible
            // until time 10.2, inclusive.
            baseballForgivenessEndTime = Time.time + Ctx.BaseballHoldForgivenessDuration;
            holdProfile = Ctx.heldObject != null ? Ctx.heldObject.GetComponent<GloveHoldProfile>() : null;
            Ctx.PlayHoldAnimation(holdProfile != null ? holdProfile.HoldPose : GloveHoldPose.Carry);

            heldBody = Ctx.heldObject != null ? Ctx.heldObject.GetComponent<Rigidbody>() : null;
            if (heldBody != null)
            {
                wasKinematic = heldBody.isKinematic;
                originalInterpolation = heldBody.interpolation;
                // Zeroed while the body is still non-kinematic, so it carries no leftover momentum
                // into the hold.
                heldBody.linearVelocity = Vector3.zero;
                heldBody.angularVelocity = Vector3.zero;
                heldBody.isKinematic = true;
                heldBody.interpolation = RigidbodyInterpolation.None;
                controlsHeldBodyPhysics = true;

                if (Ctx.restPos != null)
                {
                    // Inverse(hold) * body gives the body's rotation in the hold point's frame, so
                    // hold * offset rebuilds it later; a hold point at 90° yaw and a body at 120°
                    // yaw give a 30° offset.
                    rotationOffsetFromHoldPoint = Quaternion.Inverse(Ctx.restPos.transform.rotation) * heldBody.rotation;
                    hasRotationOffset = true;
                }

                // Called only when a Rigidbody exists; an object without one gets a single
                // HoldObject pass and then leaves through the null check in CheckSwitchStates.
                Ctx.AttachHeldObjectToGlove();
            }

            heldBreakable = Ctx.heldObject != null ? Ctx.heldObject.GetComponent<Breakable>() : null;
            if (heldBreakable != null)
            {
                // Removed again by StopListeningForBreak, both on exit and when the object breaks.
                heldBreakable.Broken += OnHeldObjectBroken;
            }

            InitializeSubState();
        }

        public override void UpdateState()
        {
            // Ends the hold before HoldObject touches an object that the context no longer reports
            // as usable.
            if (!Ctx.HasUsableHeldObject)
            {
                Ctx.ClearLostHeldObject();
                SwitchState(Factory.Unequipping());
                return;
            }

            HoldObject();
            CheckSwitchStates();
        }

        public override void ExitState()
        {
            StopListeningForBreak();
            Ctx.RestoreHeldObjectHierarchy();
            RestoreHeldBodyPhysics();
        }

        public override void CheckSwitchStates()
        {
            // Checked before any input, so a parry inside the window wins over a tap in the same
            // frame; a duration of zero turns this path off.
            if (Ctx.BaseballHoldForgivenessDuration > 0f &&
                Time.time <= baseballForgivenessEndTime &&
                Ctx.DualBladePerfectParryActive)
            {
                Ctx.LaunchHeldObjectAsBaseball();
                SwitchState(Factory.Idle());
                return;
            }

            // A single tap is checked before a double tap, so when both flags are set the object
            // is fired as a projectile.
            if (InputManager.Instance.gloveTap)
            {
                SwitchState(Factory.BlastProjectile());
                return;
            }

            if (InputManager.Instance.gloveDoubleTap)
            {
                SwitchState(Factory.ReleaseObject());
                return;
            }

            if (heldBody == null || Ctx.heldObject == null)
            {
                Ctx.ClearLostHeldObject();
                SwitchState(Factory.Unequipping());
            }
        }

        public override void InitializeSubState()
        {
        }

        private void OnHeldObjectBroken(DamageInfo cause)
        {
            // Performs the same cleanup as ExitState at break time and also clears the context's
            // held object. The later ExitState does no harm, because both local helpers reset
            // their own guards.
            StopListeningForBreak();
            Ctx.RestoreHeldObjectHierarchy();
            RestoreHeldBodyPhysics();
            Ctx.ClearLostHeldObject();
        }

        private void StopListeningForBreak()
        {
            if (heldBreakable != null)
            {
                heldBreakable.Broken -= OnHeldObjectBroken;
            }

            heldBreakable = null;
        }

        private void RestoreHeldBodyPhysics()
        {
            if (!controlsHeldBodyPhysics)
            {
                return;
            }

            // Cleared before the null check so that no later call tries the restore again.
            controlsHeldBodyPhysics = false;
            if (heldBody == null)
            {
                return;
            }

            heldBody.isKinematic = wasKinematic;
            heldBody.interpolation = originalInterpolation;
        }

        private void HoldObject()
        {
            if (Ctx.heldObject == null || Ctx.restPos == null)
            {
                return;
            }

            // With HoldLerpSpeed 10 at 60 fps, t ≈ 0.167, so each frame closes about a sixth of
            // the remaining gap; the clamp makes a long frame snap to the target instead of
            // overshooting.
            float t = Mathf.Clamp01(Ctx.HoldLerpSpeed * Time.deltaTime);
            Vector3 authoredPositionOffset = holdProfile != null ? holdProfile.LocalPositionOffset : Vector3.zero;
            // The offset is in the hold point's local space, so it turns and scales with the hold
            // point.
            Vector3 targetPosition = Ctx.restPos.transform.TransformPoint(authoredPositionOffset);

            float poseBobMultiplier = holdProfile != null ? holdProfile.HoverBobMultiplier : 1f;
            float bobAmplitude = Ctx.HoldBobAmplitude * poseBobMultiplier;
            if (bobAmplitude > 0f && Ctx.HoldBobFrequency > 0f)
            {
                // The phase wraps within [0,1); a frequency of 0.5 completes one cycle every 2
                // seconds, and at phase 0.25 the sine adds the full amplitude upward.
                bobPhase = Mathf.Repeat(bobPhase + Ctx.HoldBobFrequency * Time.deltaTime, 1f);
                float bobOffset = Mathf.Sin(bobPhase * Mathf.PI * 2f) * bobAmplitude;
                targetPosition += Vector3.up * bobOffset;
            }

            Ctx.heldObject.transform.position = Vector3.Lerp(
                Ctx.heldObject.transform.position, targetPosition, t);

            // Fallback for when restPos was missing at entry or there was no Rigidbody: the offset
            // is captured from the current pose on the first frame that restPos exists.
            if (!hasRotationOffset)
            {
                rotationOffsetFromHoldPoint = Quaternion.Inverse(Ctx.restPos.transform.rotation) * Ctx.heldObject.transform.rotation;
                hasRotationOffset = true;
            }

            float poseSpinMultiplier = holdProfile != null ? holdProfile.HoverSpinMultiplier : 1f;
            // A zero multiplier resets the spin rather than freezing it, so the held rotation
            // shows without any turn.
            if (poseSpinMultiplier > 0f)
            {
                // Wraps within [0,360); a spin speed of 90 with a multiplier of 2 adds 180 degrees
                // per second.
                accumulatedHoverSpin = Mathf.Repeat(
                    accumulatedHoverSpin + Ctx.HoldSpinSpeed * poseSpinMultiplier * Time.deltaTime,
                    360f);
            }
            else
            {
                accumulatedHoverSpin = 0f;
            }

            Quaternion heldLocalRotation = holdProfile != null && holdProfile.OverrideRotation
                ? holdProfile.LocalHeldRotation
                : rotationOffsetFromHoldPoint;
            Quaternion spinRotation = Quaternion.AngleAxis(accumulatedHoverSpin, Vector3.up);
            // The spin is multiplied last, so it turns about the object's own up axis after the
            // hold point rotation and the held offset are applied.
            Ctx.heldObject.transform.rotation = Ctx.restPos.transform.rotation * heldLocalRotation * spinRotation;
        }
    }
}
