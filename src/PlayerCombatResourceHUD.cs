/*
 * Connects configured resource widgets to the sources held by a PlayerResourceRegistry. On enable
 * it takes the assigned registry, or one on a parent, subscribes to its RegistryRefreshed event
 * and asks it to refresh, which raises that event and rebinds every widget. On disable it
 * unsubscribes and unbinds all the widgets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    [DisallowMultipleComponent]
    public sealed class PlayerCombatResourceHUD : MonoBehaviour
    {
        [SerializeField]
        PlayerResourceRegistry resourceRegistry;

        [SerializeField]
        List<ResourceWidgetBinding> bindings = new List<ResourceWidgetBinding>();

        void OnEnable()
        {
            ResolveRegistry();
            if (resourceRegistry == null)
            {
                return;
            }

            resourceRegistry.RegistryRefreshed += BindConfiguredWidgets;
            // Refreshing raises RegistryRefreshed, so the widgets are bound right after the
            // subscription above.
            resourceRegistry.RefreshSources();
        }

        void OnDisable()
        {
            if (resourceRegistry != null)
            {
                resourceRegistry.RegistryRefreshed -= BindConfiguredWidgets;
            }

            UnbindConfiguredWidgets();
        }

        void BindConfiguredWidgets()
        {
            for (int i = 0; i < bindings.Count; i++)
            {
                ResourceWidgetBinding binding = bindings[i];
                if (binding == null || binding.widget == null)
                {
                    continue;
                }

                // A widget whose resource is unset or missing from the registry is unbound rather
                // than left on an old source.
                if (binding.resource != null && resourceRegistry.TryGetSource(binding.resource, out IPlayerResourceSource source))
                {
                    binding.widget.Bind(source);
                }
                else
                {
                    binding.widget.Unbind();
                }
            }
        }

        void UnbindConfiguredWidgets()
        {
            for (int i = 0; i < bindings.Count; i++)
            {
                ResourceWidgetBinding binding = bindings[i];
                if (binding?.widget != null)
                {
                    binding.widget.Unbind();
                }
            }
        }

        void ResolveRegistry()
        {
            if (resourceRegistry == null)
            {
                // Only fills an empty field, so an assigned registry is kept; OnValidate calls
                // this in the editor too.
                resourceRegistry = GetComponentInParent<PlayerResourceRegistry>();
            }
        }

        void OnValidate()
        {
            ResolveRegistry();
        }

        [Serializable]
        sealed class ResourceWidgetBinding
        {
            public PlayerResourceDefinition resource;
            public PlayerResourceWidget widget;
        }
    }
}
