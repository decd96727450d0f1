/*
 * Turns each frame's look delta and attack-button state into attack intents. While the button is
 * held, deltas feed a sliding time window whose average velocity is the gesture speed. The first
 * sample fast enough fixes an initial slash direction. A later sample that is fast enough and
 * points back against that direction emits one Heavy intent for the press. Releasing the button
 * without a Heavy emits a Light intent. A null config clears all tracking.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaGestureRecognizer")]
    public sealed class DualBladeGestureRecognizer
    {
        /// <summary>
        /// Keeps only the most recent VelocitySampleWindow seconds of look input, so the velocity
        /// reflects recent motion rather than the whole press.
        /// </summary>
        private readonly VelocityWindow velocityWindow = new();

        private bool wasAttackHeld;
        /// <summary>
        /// Once set, it blocks further Heavy intents for this press and suppresses the Light intent
        /// on release.
        /// </summary>
        private bool emittedIntentDuringCurrentPress;

        public bool IsInitialSlashQualified { get; private set; }
        public Vector2 InitialSlashDirection { get; private set; }
        public float InitialQualificationSpeed { get; private set; }
        public Vector2 CurrentLookVelocity { get; private set; }
        public float CurrentLookSpeed => CurrentLookVelocity.magnitude;
        public float LastHeavyReversalSpeed { get; private set; }
        public float LastReversalAlignment { get; private set; }

        /// <summary>
        /// Call once per frame. It returns true only on the frame a valid intent is produced, and
        /// intent is default on every other frame.
        /// </summary>
        public bool TryRecognize(Vector2 lookDelta,
                                 bool attackHeld,
                                 float unscaledDeltaTime,
                                 DualBladeGestureConfig config,
                                 out DualBladeAttackIntent intent)
        {
            intent = default;

            // Resetting also clears wasAttackHeld, so a press in progress when the config
            // disappears yields no Light intent on release.
            if (config == null)
            {
                Reset();
                return false;
            }

            if (!attackHeld)
                return ResolveRelease(out intent);

            // This is the first held frame of a press. State from the previous press is cleared,
            // including the diagnostic speed and alignment values.
            if (!wasAttackHeld)
            {
                ResetGestureTracking();
                InitialQualificationSpeed = 0f;
                LastHeavyReversalSpeed = 0f;
                LastReversalAlignment = 0f;
                wasAttackHeld = true;
            }

            // After a Heavy is emitted, the window is no longer fed for the rest of the press.
            if (emittedIntentDuringCurrentPress)
                return false;

            velocityWindow.Add(lookDelta,
                               unscaledDeltaTime,
                               config.VelocitySampleWindow);

            CurrentLookVelocity = velocityWindow.Velocity;

            if (!IsInitialSlashQualified)
            {
                // The epsilon test rejects a still stick even when MinimumInitialSlashSpeed is
                // configured as zero. The qualifying frame itself returns false, so reversal is
                // tested from the next frame on.
                if (CurrentLookSpeed <= Mathf.Epsilon ||
                    CurrentLookSpeed < config.MinimumInitialSlashSpeed)
                    return false;

                IsInitialSlashQualified = true;
                InitialSlashDirection = CurrentLookVelocity.normalized;
                InitialQualificationSpeed = CurrentLookSpeed;
                return false;
            }

            // Alignment is 1 for an exact reversal, 0 for perpendicular motion and -1 for
            // continuing forward. For example, initial (1,0) and velocity (-3,4) normalize to
            // (-0.6,0.8), and the dot with (-1,0) is 0.6.
            float alignment = Vector2.Dot(CurrentLookVelocity.normalized, -InitialSlashDirection);
            if (CurrentLookSpeed < config.MinimumHeavyReversalSpeed ||
                alignment < config.MinimumReversalAlignment)
                return false;

            LastHeavyReversalSpeed = CurrentLookSpeed;
            LastReversalAlignment = alignment;

            intent = new DualBladeAttackIntent(
                DualBladeAttackStrength.Heavy,
                CurrentLookVelocity,
                InitialSlashDirection);

            emittedIntentDuringCurrentPress = intent.IsValid;
            return intent.IsValid;
        }

        public void Reset()
        {
            ResetGestureTracking();
            wasAttackHeld = false;
            InitialQualificationSpeed = 0f;
            LastHeavyReversalSpeed = 0f;
            LastReversalAlignment = 0f;
        }

        /// <summary>
        /// This runs on every released frame, but wasAttackHeld is cleared on the first one, so a
        /// Light intent comes at most once per release.
        /// </summary>
        private bool ResolveRelease(out DualBladeAttackIntent intent)
        {
            intent = default;

            bool shouldEmitLightAttack =
                wasAttackHeld &&
                !emittedIntentDuringCurrentPress;

            ResetGestureTracking();
            wasAttackHeld = false;

            if (!shouldEmitLightAttack)
                return false;

            intent = new DualBladeAttackIntent(
                DualBladeAttackStrength.Light,
                Vector2.zero,
                Vector2.zero);

            return intent.IsValid;
        }

        private void ResetGestureTracking()
        {
            velocityWindow.Reset();
            IsInitialSlashQualified = false;
            InitialSlashDirection = Vector2.zero;
            CurrentLookVelocity = Vector2.zero;
            emittedIntentDuringCurrentPress = false;
        }

        /// <summary>
        /// A ring buffer of up to 128 (delta, duration) samples with running sums. Velocity is the
        /// total delta divided by the total duration, which gives look units per second over the
        /// window.
        /// </summary>
        private sealed class VelocityWindow
        {
            private const int Capacity = 128;
            private const float MinimumDuration = 0.0001f;

            private readonly Vector2[] deltas = new Vector2[Capacity];
            private readonly float[] durations = new float[Capacity];

            private int head;
            private int count;
            private Vector2 accumulatedDelta;
            private float accumulatedDuration;

            public Vector2 Velocity =>
                accumulatedDuration <= Mathf.Epsilon
                    ? Vector2.zero
                    : accumulatedDelta / accumulatedDuration;

            public void Add(Vector2 delta, float duration, float windowDuration)
            {
                // The clamps keep zero or negative frame times counted and keep the division in
                // Velocity defined.
                duration = Mathf.Max(MinimumDuration, duration);
                windowDuration = Mathf.Max(MinimumDuration, windowDuration);

                // For example, with a 0.1 s window and a 0.4 s frame of delta (8,0), the frame is
                // cut to (2,0) over 0.1 s, and older samples are dropped because this slice alone
                // fills the window.
                if (duration > windowDuration)
                {
                    // Preserve the direction and keep only the most recent slice of a stalled frame.
                    delta *= windowDuration / duration;
                    duration = windowDuration;
                    Reset();
                }

                // With very short frames, the 128-sample limit can drop samples before the window
                // duration is reached.
                if (count == Capacity)
                    RemoveOldest();

                int index = (head + count) % Capacity;
                deltas[index] = delta;
                durations[index] = duration;
                count++;

                accumulatedDelta += delta;
                accumulatedDuration += duration;

                TrimTo(windowDuration);
            }

            public void Reset()
            {
                head = 0;
                count = 0;
                accumulatedDelta = Vector2.zero;
                accumulatedDuration = 0f;
            }

            /// <summary>
            /// Whole oldest samples are dropped while they fit inside the overflow, and then the
            /// oldest is shrunk proportionally. For example, with a 0.1 s window, a 0.12 s total
            /// and an oldest sample of (10,0) over 0.05 s, the overflow is 0.02, the fraction is
            /// 0.4, and (4,0) is removed, leaving (6,0) over 0.03 s.
            /// </summary>
            private void TrimTo(float windowDuration)
            {
                float overflow = accumulatedDuration - windowDuration;

                while (count > 0 && overflow > Mathf.Epsilon)
                {
                    float oldestDuration = durations[head];

                    if (oldestDuration <= overflow + Mathf.Epsilon)
                    {
                        overflow -= oldestDuration;
                        RemoveOldest();
                        continue;
                    }

                    float trimmedFraction = overflow / oldestDuration;
                    Vector2 removedDelta =
                        deltas[head] * trimmedFraction;

                    deltas[head] -= removedDelta;
                    durations[head] -= overflow;

                    accumulatedDelta -= removedDelta;
                    accumulatedDuration -= overflow;
                    overflow = 0f;
                }
            }

            /// <summary>
            /// The running sums are reduced before the slot is cleared and head advances, keeping
            /// them equal to the stored samples.
            /// </summary>
            private void RemoveOldest()
            {
                if (count == 0)
                    return;

                accumulatedDelta -= deltas[head];
                accumulatedDuration -= durations[head];

                deltas[head] = Vector2.zero;
                durations[head] = 0f;

                head = (head + 1) % Capacity;
                count--;
            }
        }
    }
}
