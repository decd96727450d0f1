/*
 * Shows ammo as clip and reserve text for a bound resource source, and falls back to the rounded
 * current and maximum values for sources that are not ammo sources.
 */
using TMPro;
using UnityEngine;

namespace Sytatia
{
    public sealed class PlayerAmmoWidget : PlayerResourceWidget
    {
        [SerializeField] private TextMeshProUGUI ammoText;

        protected override void ApplyResourceValue(
            float current,
            float maximum,
            bool isAvailable,
            bool immediate)
        {
            if (ammoText == null)
                return;

            if (!isAvailable)
            {
                ammoText.SetText(string.Empty);
                return;
            }

            if (BoundSource is IPlayerAmmoResourceSource ammoSource)
            {
                // With 12 rounds in the clip and 48 in reserve this shows "12 / 48", so the
                // right-hand number is reserve, not clip capacity.
                ammoText.SetText($"{ammoSource.ClipAmmo} / {ammoSource.ReserveAmmo}");
                return;
            }

            ammoText.SetText($"{Mathf.RoundToInt(current)} / {Mathf.RoundToInt(maximum)}");
        }

        /// <summary>
        /// Clears the text so nothing stale stays on screen once no source is bound.
        /// </summary>
        protected override void OnSourceUnbound()
        {
            if (ammoText != null)
                ammoText.SetText(string.Empty);
        }
    }
}
