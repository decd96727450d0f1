/*
 * Spawns loot when the crate breaks: OnBreak picks itemsToSpawn prefabs at random, with repeats
 * allowed, places them at the crate's position and registers each with ObjectManager when an
 * instance exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Breakable loot crate that spawns random resources when broken.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Crate : Breakable
    {
        [Header("Loot")]
        [SerializeField, Min(0f)] private int itemsToSpawn = 3;
        public List<GameObject> resources_prefabs;

        protected override void OnBreak(DamageInfo cause)
        {
            if (itemsToSpawn <= 0 || resources_prefabs == null || resources_prefabs.Count == 0)
                return;

            Vector3 origin = transform.position;
            for (int i = 0; i < itemsToSpawn; i++)
            {
                // The integer Range excludes its upper bound, so every index is valid; a null
                // entry still uses up one of the spawns.
                var prefab = resources_prefabs[Random.Range(0, resources_prefabs.Count)];
                if (prefab == null) continue;
                var spawned = Instantiate(prefab, origin, Quaternion.identity);
                ObjectManager.Instance?.Register(spawned);
            }
        }
    }
}
