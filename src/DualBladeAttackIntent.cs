/*
 * Classifies a swing's release input into one of the slash directions and freezes that result
 * together with the attack strength and a normalised starting direction. IsValid rejects an intent
 * that was never built through the constructor, and it rejects a non-light attack whose release
 * input had no usable direction.
 */
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Frozen classification of how an attack started and the final release input.
    /// </summary>
    public readonly struct DualBladeAttackIntent
    {
        /// <summary>
        /// Only the constructor sets this, so it stays false in default(DualBladeAttackIntent).
        /// IsValid relies on it to tell an unset value from one built with zero input.
        /// </summary>
        private readonly bool wasCreated;

        public DualBladeAttackStrength Strength { get; }
        public Vector2 InitialDirection { get; }
        public Vector2 ReleaseInput { get; }
        public DualBladeSlashDirection SlashDirection { get; }

        public bool IsValid => wasCreated &&
            (Strength == DualBladeAttackStrength.Light || SlashDirection != DualBladeSlashDirection.None);

        public DualBladeAttackIntent(
            DualBladeAttackStrength strength,
            Vector2 releaseInput,
            Vector2 initialDirection = default)
        {
            wasCreated = true;
            Strength = strength;
            // Near-zero input is stored as Vector2.zero so that a tiny vector is never normalised.
            InitialDirection = initialDirection.sqrMagnitude > Mathf.Epsilon ? initialDirection.normalized : Vector2.zero;
            ReleaseInput = releaseInput;
            SlashDirection = ClassifyDirection(releaseInput);
        }

        public static DualBladeSlashDirection ClassifyDirection(Vector2 direction)
        {
            if (direction.sqrMagnitude <= Mathf.Epsilon)
                return DualBladeSlashDirection.None;

            // Atan2 gives a value from -180 to 180. Negative angles are shifted into 0–360, so
            // (0,-1) gives -90, which becomes 270 and is classified as Down.
            float degrees = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            if (degrees < 0f)
                degrees += 360f;

            // The sectors are uneven. UpRight covers everything above 22.5 up to 90 and UpLeft
            // covers 90 to 157.5, so straight up at exactly 90 is classified as UpRight. There is
            // no pure Up result.
            if (degrees <= 22.5f || degrees >= 337.5f)
                return DualBladeSlashDirection.Right;
            if (degrees <= 90f)
                return DualBladeSlashDirection.UpRight;
            if (degrees < 157.5f)
                return DualBladeSlashDirection.UpLeft;
            if (degrees <= 202.5f)
                return DualBladeSlashDirection.Left;
            if (degrees < 247.5f)
                return DualBladeSlashDirection.DownLeft;
            if (degrees <= 292.5f)
                return DualBladeSlashDirection.Down;
            return DualBladeSlashDirection.DownRight;
        }
    }
}
