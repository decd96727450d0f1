/*
 * Shows a resource as a row of images, one per unit. The current value, rounded to a whole number,
 * sets how many are drawn in the filled color, and the maximum is not used. The widget can hide
 * itself while its source is unavailable or unbound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Sytatia
{
    public sealed class SegmentedResourceWidget : PlayerResourceWidget
    {
        [SerializeField]
        List<Image> segments = new List<Image>();

        [SerializeField]
        Color filledColor = Color.cyan;

        [SerializeField]
        Color emptyColor = new Color(0.15f, 0.18f, 0.2f, 0.55f);

        [SerializeField]
        bool hideWhenUnavailable = true;

        protected override void ApplyResourceValue(
            float current,
            float maximum,
            bool isAvailable,
            bool immediate)
        {
            // Deactivating the GameObject leaves the source subscription in place, so a later
            // change with isAvailable true shows it again.
            if (hideWhenUnavailable && gameObject.activeSelf != isAvailable)
            {
                gameObject.SetActive(isAvailable);
            }

            if (!isAvailable)
            {
                return;
            }

            // For example, 2.6 with five segments fills three. RoundToInt sends halves to the even
            // number, so 2.5 fills two, and values beyond the segment count fill every segment.
            int filled = Mathf.Clamp(Mathf.RoundToInt(current), 0, segments.Count);
            for (int i = 0; i < segments.Count; i++)
            {
                if (segments[i] != null)
                {
                    segments[i].color = i < filled ? filledColor : emptyColor;
                }
            }
        }

        protected override void OnSourceUnbound()
        {
            if (hideWhenUnavailable)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
