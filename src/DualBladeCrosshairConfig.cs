/*
 * Holds a crosshair sprite and its size as a plain data asset with no logic; readers use the two
 * public fields directly.
 */
using UnityEngine;

namespace Sytatia
{
    [CreateAssetMenu(fileName = "DualBlade Crosshair Config", menuName = "DualBlade/Crosshair Config", order = 6)]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaCrosshairConfig")]
    public class DualBladeCrosshairConfig : ScriptableObject
    {
        public Sprite icon;  // Sprite asset to use
        public Vector2 dimensions;  // Appearance dimensions to use
    }
}
