/*
 * Collects the player's resource sources into a map keyed by their PlayerResourceDefinition asset
 * and forwards their change events. RefreshSources rebuilds the map from every MonoBehaviour under
 * the search root, including inactive ones, then re-adds sources registered from outside the
 * hierarchy. Each added source is subscribed to, and ClearSources removes those subscriptions.
 * RegistryRefreshed tells listeners, such as the HUD, to look sources up again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    [DisallowMultipleComponent]
    public sealed class PlayerResourceRegistry : MonoBehaviour
    {
        [Tooltip("Hierarchy searched for resource sources. Defaults to this player.")]
        [SerializeField]
        Transform resourceRoot;

        /// <summary>
        /// Holds at most one source per definition; the first one added wins.
        /// </summary>
        readonly Dictionary<PlayerResourceDefinition, IPlayerResourceSource> sources =
            new Dictionary<PlayerResourceDefinition, IPlayerResourceSource>();
        /// <summary>
        /// Tracks what this registry subscribed to, so ClearSources unsubscribes exactly those.
        /// </summary>
        readonly List<IPlayerResourceSource> subscribedSources = new List<IPlayerResourceSource>();
        /// <summary>
        /// Unlike sources, this list survives refreshes, and each refresh rebuilds the map entries
        /// from it.
        /// </summary>
        readonly List<IPlayerResourceSource> externalSources = new List<IPlayerResourceSource>();

        public event Action<IPlayerResourceSource> ResourceRegistered;
        public event Action<IPlayerResourceSource> ResourceChanged;
        public event Action RegistryRefreshed;

        void OnEnable()
        {
            RefreshSources();
        }

        void OnDisable()
        {
            ClearSources();
        }

        public void RefreshSources()
        {
            ClearSources();
            Transform searchRoot = resourceRoot != null ? resourceRoot : transform;
            // Passing true includes components on inactive children.
            MonoBehaviour[] behaviours = searchRoot.GetComponentsInChildren<MonoBehaviour>(true);

            for (int i = 0; i < behaviours.Length; i++)
            {
                if (behaviours[i] is not IPlayerResourceSource source ||
                    source.ResourceDefinition == null)
                {
                    continue;
                }

                AddSource(source, behaviours[i]);
            }

            // Hierarchy sources are added first, so they win over external ones for a shared
            // definition. Walking backwards lets destroyed entries be removed in place.
            for (int i = externalSources.Count - 1; i >= 0; i--)
            {
                IPlayerResourceSource source = externalSources[i];
                // Unity's overloaded == reports a destroyed object as null even though the C#
                // reference is not, which is how dead external sources are detected.
                if (source is UnityEngine.Object unityObject && unityObject == null)
                {
                    externalSources.RemoveAt(i);
                    continue;
                }

                AddSource(source, source as UnityEngine.Object);
            }

            RegistryRefreshed?.Invoke();
        }

        public void RegisterExternalSource(IPlayerResourceSource source)
        {
            if (source == null || externalSources.Contains(source))
            {
                return;
            }

            externalSources.Add(source);
            // Added without a full refresh. If its definition is already taken, a warning is
            // logged and the source is not mapped now, but it stays in the list for later
            // refreshes.
            AddSource(source, source as UnityEngine.Object);
            RegistryRefreshed?.Invoke();
        }

        public void UnregisterExternalSource(IPlayerResourceSource source)
        {
            if (source == null || !externalSources.Remove(source))
            {
                return;
            }

            // A refresh rebuilds the map without the removed source. When the registry is
            // disabled, the map is just cleared and OnEnable rebuilds it later.
            if (isActiveAndEnabled)
            {
                RefreshSources();
            }
            else
            {
                ClearSources();
            }
        }

        public bool TryGetSource(
            PlayerResourceDefinition definition,
            out IPlayerResourceSource source)
        {
            if (definition == null)
            {
                source = null;
                return false;
            }

            return sources.TryGetValue(definition, out source);
        }

        void OnResourceChanged(IPlayerResourceSource source)
        {
            ResourceChanged?.Invoke(source);
        }

        void AddSource(IPlayerResourceSource source, UnityEngine.Object context)
        {
            if (source == null || source.ResourceDefinition == null)
            {
                return;
            }

            PlayerResourceDefinition definition = source.ResourceDefinition;
            // Adding the same source again does nothing. A different source for a taken definition
            // logs a warning and is neither added nor subscribed to.
            if (sources.TryGetValue(definition, out IPlayerResourceSource existing))
            {
                if (!ReferenceEquals(existing, source))
                {
                    Debug.LogWarning(
                        $"Duplicate player resource source for '{definition.DisplayName}' on {name}.",
                        context);
                }
                return;
            }

            sources.Add(definition, source);
            subscribedSources.Add(source);
            source.ResourceChanged += OnResourceChanged;
            ResourceRegistered?.Invoke(source);
        }

        void ClearSources()
        {
            for (int i = 0; i < subscribedSources.Count; i++)
            {
                subscribedSources[i].ResourceChanged -= OnResourceChanged;
            }

            subscribedSources.Clear();
            sources.Clear();
        }

        void OnValidate()
        {
            // Editor-only default; at runtime RefreshSources also falls back to this transform.
            if (resourceRoot == null)
            {
                resourceRoot = transform;
            }
        }
    }
}
