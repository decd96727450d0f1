/*
 * Draws health as two stacked fill images with a delayed chip. On damage, the front bar drops at
 * once, and the back bar, tinted with the damage color, shrinks to match over chipDuration. On
 * healing, the back bar jumps ahead in the healing color and the front bar grows to meet it.
 * Update eases whichever single animation is active with smoothstep.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Sytatia
{
    public sealed class PlayerHealthBarWidget : PlayerResourceWidget
    {
        enum AnimatedLayer
        {
            None,
            Front,
            Back
        }

        [Header("Images")]
        [SerializeField]
        Image frontHealthBar;

        [SerializeField]
        Image backHealthBar;

        [Header("Chip Animation")]
        [SerializeField]
        [Min(0.01f)]
        float chipDuration = 2f;

        [SerializeField]
        Color damageChipColor = Color.red;

        [SerializeField]
        Color healingChipColor = Color.cyan;

        /// <summary>
        /// The image Update is easing; None means no animation is running.
        /// </summary>
        AnimatedLayer animatedLayer;
        float animationStartFill;
        float animationTargetFill;
        float animationElapsed;

        void Update()
        {
            if (animatedLayer == AnimatedLayer.None)
            {
                return;
            }

            animationElapsed += Time.deltaTime;
            // For example, with chipDuration 2, progress is 0.5 after one second, smoothstep gives
            // 0.5, and a chip from 0.8 to 0.5 shows 0.65.
            float progress = Mathf.Clamp01(animationElapsed / Mathf.Max(0.01f, chipDuration));
            float fill = Mathf.Lerp(animationStartFill, animationTargetFill, Mathf.SmoothStep(0f, 1f, progress));

            if (animatedLayer == AnimatedLayer.Front && frontHealthBar != null)
            {
                frontHealthBar.fillAmount = fill;
            }
            else if (animatedLayer == AnimatedLayer.Back && backHealthBar != null)
            {
                backHealthBar.fillAmount = fill;
            }

            if (progress >= 1f)
            {
                animatedLayer = AnimatedLayer.None;
            }
        }

        protected override void ApplyResourceValue(
            float current,
            float maximum,
            bool isAvailable,
            bool immediate)
        {
            if (frontHealthBar == null || backHealthBar == null)
            {
                return;
            }

            float normalized = GetNormalizedValue(current, maximum);

            // Immediate updates, which Bind sends when a source is first attached, skip the chip
            // and stop any running animation.
            if (immediate)
            {
                frontHealthBar.fillAmount = normalized;
                backHealthBar.fillAmount = normalized;
                animatedLayer = AnimatedLayer.None;
                return;
            }

            if (normalized < frontHealthBar.fillAmount)
            {
                frontHealthBar.fillAmount = normalized;
                backHealthBar.color = damageChipColor;
                // The chip starts from the back bar's current fill, so a hit during a running chip
                // continues from where the bar is instead of jumping.
                BeginAnimation(AnimatedLayer.Back, backHealthBar.fillAmount, normalized);
            }
            else if (normalized > frontHealthBar.fillAmount)
            {
                backHealthBar.fillAmount = normalized;
                backHealthBar.color = healingChipColor;
                BeginAnimation(AnimatedLayer.Front, frontHealthBar.fillAmount, normalized);
            }
        }

        void BeginAnimation(AnimatedLayer layer, float startFill, float targetFill)
        {
            animatedLayer = layer;
            animationStartFill = startFill;
            animationTargetFill = targetFill;
            animationElapsed = 0f;
        }

        void OnValidate()
        {
            // Keeps the duration positive for the division in Update, which also guards with
            // Mathf.Max.
            chipDuration = Mathf.Max(0.01f, chipDuration);
        }
    }
}
