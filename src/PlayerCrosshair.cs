/*
 * Keeps two layers for the HUD crosshair: the weapon crosshair, held in currentCrosshair and
 * currentDimensions, and an interact crosshair shown over it. SetInteractCrosshair swaps in the
 * interact sprite and ResetInteractCrosshair puts the weapon one back. SetDualBladeCrosshair
 * changes the weapon crosshair and shows it at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Sytatia
{
    /// <summary>
    /// Drives the HUD crosshair Image: the current weapon's crosshair, swapped for the interact
    /// crosshair while an Interactable is in reach.
    /// </summary>
    public class PlayerCrosshair : MonoBehaviour
    {
        [Tooltip("Crosshair Image on the HUD. Defaults to the Image on this object.")]
        [SerializeField] private Image crosshairImage;

        [Header("Default")]
        [Tooltip("Shown when no weapon crosshair is set. Defaults to the Image's sprite.")]
        [SerializeField] private Sprite defaultCrosshair;
        [SerializeField] private Vector2 defaultDimensions = new Vector2(32f, 32f);

        [Header("Interact")]
        [SerializeField] private Sprite interactCrosshair;
        [SerializeField] private Vector2 interactDimensions = new Vector2(32f, 32f);

        [Header("Debug (read-only)")]
        [Tooltip("Size the crosshair is drawn at.")]
        [SerializeField] private Vector2 dimensions;

        /// <summary>
        /// The weapon crosshair that ResetInteractCrosshair returns to.
        /// </summary>
        private Sprite currentCrosshair;
        private Vector2 currentDimensions;

        public Vector2 Dimensions => dimensions;

        void Awake()
        {
            if (crosshairImage == null)
                crosshairImage = GetComponent<Image>();
            // Falls back to the sprite already on the Image, so a scene that sets no default keeps
            // its own look.
            if (defaultCrosshair == null && crosshairImage != null)
                defaultCrosshair = crosshairImage.sprite;

            currentCrosshair = defaultCrosshair;
            currentDimensions = defaultDimensions;
            // Shows the default at start, so dimensions is set before anything reads Dimensions.
            ResetInteractCrosshair();
        }

        public void SetInteractCrosshair()
        {
            Show(interactCrosshair, interactDimensions);
        }

        public void ResetInteractCrosshair()
        {
            Show(currentCrosshair, currentDimensions);
        }

        public void SetDualBladeCrosshair(DualBladeScriptableObject dualBlade)
        {
            // A null blade, or a blade with no crosshair config, falls back to the defaults.
            DualBladeCrosshairConfig config = dualBlade != null ? dualBlade.CrosshairConfig : null;

            if (config != null)
            {
                currentCrosshair = config.icon;
                currentDimensions = config.dimensions;
            }
            else
            {
                currentCrosshair = defaultCrosshair;
                currentDimensions = defaultDimensions;
            }

            // Shows the new weapon crosshair right away, replacing an interact crosshair if one is
            // up.
            ResetInteractCrosshair();
        }

        void Show(Sprite sprite, Vector2 size)
        {
            // Only the sprite goes onto the Image. The size is stored in dimensions for Dimensions
            // to read, and it is stored even when there is no Image.
            dimensions = size;
            if (crosshairImage != null)
                crosshairImage.sprite = sprite;
        }
    }
}
