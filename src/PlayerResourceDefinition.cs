/*
 * An asset that names one player resource; the registry keys its sources by the asset reference
 * itself, and StableId is a text identifier kept alongside it.
 */
using UnityEngine;

namespace Sytatia
{
    [CreateAssetMenu(
        fileName = "Player Resource",
        menuName = "Player/UI/Resource Definition")]
    public sealed class PlayerResourceDefinition : ScriptableObject
    {
        [Tooltip("Stable identifier used by systems that cannot hold an asset reference.")]
        [SerializeField]
        string stableId = "resource";

        [Tooltip("Designer-facing name for this resource.")]
        [SerializeField]
        string displayName = "Resource";

        public string StableId => stableId;
        public string DisplayName => displayName;

        void OnValidate()
        {
            // Trims surrounding whitespace whenever the asset is edited in the inspector.
            stableId = stableId?.Trim();
            displayName = displayName?.Trim();
        }
    }
}
