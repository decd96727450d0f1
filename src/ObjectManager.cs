/*
 * Keeps a scene-wide list of objects that carry a PrefabGuid and converts them to and from save
 * data. Awake claims the static Instance and builds a GUID-to-prefab lookup from the configured
 * prefab list. Start registers every PrefabGuid object already in the scene unless the GameManager
 * reports a load from save. SaveData sorts each registered object into one of three lists by its
 * components and layer. LoadData destroys every PrefabGuid object in the scene, then spawns the
 * configured prefab for each saved GUID and registers it. Both directions reuse the three list
 * fields.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Sytatia
{
    public class ObjectManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; any later ObjectManager destroys its own GameObject
        /// in Awake.
        /// </summary>
        public static ObjectManager Instance;
        
        [Header("Prefab Configuration")]
        [SerializeField]
        private List<PrefabData> prefabs;

        /// <summary>
        /// Filled by BuildPrefabLookup from prefabs. The key is the guid string on the prefab
        /// asset's PrefabGuid, and SaveData writes the same string into each entry so LoadData can
        /// find the prefab again.
        /// </summary>
        [SerializeField]
        private SerializableDictionary<string, PrefabData> prefabToIDMap = new SerializableDictionary<string, PrefabData>();
        
        [Header("Runtime Tracking")]
        [SerializeField]
        private List<GameObject> objects = new List<GameObject>();
        /// <summary>
        /// The three list fields are reused by both directions: SaveData hands these very lists to
        /// the save data, and LoadData adopts the lists of the data it reads, so the same list
        /// instances are shared with the save object.
        /// </summary>
        private List<ConsumableData> consumableList;
        private List<BasicData> basicList;
        private List<DestructableData> destructableList;
        
        private void Awake()
        {
            // Unity's overloaded != treats a destroyed instance as null, so a manager whose object
            // was destroyed does not block a new one.
            if (Instance != null && Instance != this)
            {
                Destroy(this.gameObject);
                return;
            }
            Instance = this;
            
            consumableList = new List<ConsumableData>();
            basicList = new List<BasicData>();
            destructableList = new List<DestructableData>();

            // Built here so LoadData can find prefabs right away; LoadData also rebuilds it if it
            // is still empty.
            BuildPrefabLookup();
        }
        
        private void Start()
        {
            // When the GameManager reports a load from save, registration is left to LoadData,
            // which destroys the scene's PrefabGuid objects and registers the ones it spawns.
            if (GameManager.Instance && GameManager.Instance.IsLoadingFromSave)
            {
                return;
            }
            if (GameManager.Instance == null)
            {
                Debug.LogWarning("GameManager not found. Save data will not be loaded.");
            }

            // Anything registered before Start is dropped here. The scan below re-adds those
            // objects if they still have a PrefabGuid.
            objects.Clear();
            foreach (var prefabGuid in FindObjectsByType<PrefabGuid>())
            {
                Register(prefabGuid.gameObject);
            }
        }
        
        private void BuildPrefabLookup()
        {
            // Rebuilding from scratch means an entry removed from prefabs also leaves the lookup.
            prefabToIDMap.Clear();
            if (prefabs == null)
            {
                return;
            }

            foreach (PrefabData prefabData in prefabs)
            {
                if (prefabData == null || prefabData.prefabAsset == null)
                {
                    Debug.LogWarning("ObjectManager has an empty prefab configuration entry.", this);
                    continue;
                }

                PrefabGuid prefabGuid = prefabData.prefabAsset.GetComponent<PrefabGuid>();
                // An entry is skipped with a warning when its asset has no PrefabGuid or a blank
                // guid, because no saved entry could be matched to it.
                if (prefabGuid == null || string.IsNullOrWhiteSpace(prefabGuid.guid))
                {
                    Debug.LogWarning($"Saveable prefab '{prefabData.prefabAsset.name}' is missing a valid PrefabGuid.", prefabData.prefabAsset);
                    continue;
                }

                // A duplicate GUID is still stored: the later list entry overwrites the earlier
                // one, so loading that GUID spawns the last configured prefab.
                if (prefabToIDMap.ContainsKey(prefabGuid.guid))
                {
                    Debug.LogWarning($"Duplicate save prefab GUID '{prefabGuid.guid}' found on '{prefabData.prefabAsset.name}'.", prefabData.prefabAsset);
                }

                prefabToIDMap[prefabGuid.guid] = prefabData;
            }
        }
        
        public void Register(GameObject obj)
        {
            // Null and already-listed objects are ignored, so registering one object twice still
            // saves it once.
            if (obj == null || objects.Contains(obj))
            {
                return;
            }
            objects.Add(obj);
        }
        
        public void SaveData(ref ObjectConsumableData data)
        {
            if (consumableList == null) consumableList = new List<ConsumableData>();
            if (basicList == null) basicList = new List<BasicData>();
            if (destructableList == null) destructableList = new List<DestructableData>();

            // Clearing the reused lists also empties whatever save data received them from the
            // previous call.
            consumableList.Clear();
            basicList.Clear();
            destructableList.Clear();
            
            // Walking backwards lets RemoveAt drop destroyed entries without skipping the next
            // one. As a result, each saved list is in reverse registration order.
            for (int i = objects.Count - 1; i >= 0; i--)
            {
                if (objects[i] == null)
                {
                    objects.RemoveAt(i);
                    continue;
                }
                
                // Objects without a PrefabGuid stay registered but are not saved.
                PrefabGuid prefabGuid = objects[i].GetComponent<PrefabGuid>();
                
                if (prefabGuid == null)
                    continue;
                
                string objGuid = prefabGuid.guid;
                Rigidbody rb = objects[i].GetComponent<Rigidbody>();
                Destructable destructibleTarget = objects[i].GetComponent<Destructable>();

                // The order of checks matters. A Destructable always wins, then the Basic layer,
                // then having a Rigidbody, and anything left is saved as basic. A Basic-layer
                // object with a Rigidbody is therefore saved without velocity. NameToLayer returns
                // -1 when no layer has that name, and no object has layer -1, so the Basic branch
                // is then never taken.
                if (destructibleTarget != null)
                {
                    // The pose comes from the Rigidbody when there is one. Otherwise the Transform
                    // pose is used and velocity is saved as zero.
                    destructableList.Add(new DestructableData()
                    {
                        guid = objGuid,
                        scale = objects[i].transform.localScale,
                        position = rb != null ? rb.position : objects[i].transform.position,
                        rotation = rb != null ? rb.rotation.normalized : objects[i].transform.rotation.normalized,
                        velocity = rb != null ? rb.linearVelocity : Vector3.zero,
                        currentHealth = destructibleTarget.CurrentHealth
                    });
                }
                else if (objects[i].layer == LayerMask.NameToLayer("Basic"))
                {
                    basicList.Add(new BasicData()
                    {
                        guid = objGuid,
                        scale = objects[i].transform.localScale,
                        position = objects[i].transform.position,
                        rotation = objects[i].transform.rotation
                    });
                }
                else if (rb != null)
                {
                    consumableList.Add(new ConsumableData()
                    {
                        guid = objGuid,
                        scale = objects[i].transform.localScale,
                        position = rb.position,
                        rotation = rb.rotation.normalized,
                        velocity = rb.linearVelocity
                    });
                }
                else
                {
                    // An object with no Destructable, not on the Basic layer and with no Rigidbody
                    // falls back to the basic format, keeping only scale and Transform pose.
                    basicList.Add(new BasicData()
                    {
                        guid = objGuid,
                        scale = objects[i].transform.localScale,
                        position = objects[i].transform.position,
                        rotation = objects[i].transform.rotation
                    });
                }
            }

            // The data now references the manager's own lists, so a later SaveData clears and
            // refills them in place.
            data.consumableList = consumableList;
            data.basicList = basicList;
            data.destructableList = destructableList;
        }
        
        public void LoadData(ObjectConsumableData data)
        {
            // Covers a call that arrives while the lookup is still empty.
            if (prefabToIDMap.Count == 0)
            {
                BuildPrefabLookup();
            }

            // Every PrefabGuid object in the scene is removed, registered or not. Destroy takes
            // effect at the end of the frame, so the old objects still exist while the new ones
            // are spawned below.
            foreach (PrefabGuid prefabGuid in FindObjectsByType<PrefabGuid>())
            {
                if (prefabGuid != null && prefabGuid.gameObject != null)
                {
                    Destroy(prefabGuid.gameObject);
                }
            }
            objects.Clear();

            // A missing list in the data is read as empty.
            consumableList = data.consumableList ?? new List<ConsumableData>();
            basicList = data.basicList ?? new List<BasicData>();
            destructableList = data.destructableList ?? new List<DestructableData>();
            
            foreach (ConsumableData item in consumableList)
            {
                // An entry whose GUID is not in the lookup is skipped with a warning, so removing
                // a prefab from the configuration drops its saved objects.
                if (prefabToIDMap.TryGetValue(item.guid, out PrefabData prefabData))
                {
                    // The parent comes from the configured prefab entry, not from the save.
                    Transform parent = prefabData.parent != null ? prefabData.parent.transform : null;
                    GameObject newObj = Instantiate(prefabData.prefabAsset, item.position, item.rotation, parent);
                    newObj.transform.localScale = item.scale;
                    Rigidbody rb = newObj.GetComponent<Rigidbody>();
                    // Saved velocity is written only to non-kinematic bodies.
                    if (rb != null && !rb.isKinematic)
                    {
                        rb.linearVelocity = item.velocity;
                    }
                    Register(newObj);
                }
                else
                {
                    Debug.LogWarning($"No configured prefab found for saved GUID '{item.guid}'.", this);
                }
            }

            foreach (BasicData item in basicList)
            {
                if (prefabToIDMap.TryGetValue(item.guid, out PrefabData prefabData))
                {
                    Transform parent = prefabData.parent != null ? prefabData.parent.transform : null;
                    GameObject newObj = Instantiate(prefabData.prefabAsset, item.position, item.rotation, parent);
                    newObj.transform.localScale = item.scale;
                    Register(newObj);
                }
                else
                {
                    Debug.LogWarning($"No configured prefab found for saved GUID '{item.guid}'.", this);
                }
            }

            foreach (DestructableData item in destructableList)
            {
                if (prefabToIDMap.TryGetValue(item.guid, out PrefabData prefabData))
                {
                    Transform parent = prefabData.parent != null ? prefabData.parent.transform : null;
                    GameObject newObj = Instantiate(prefabData.prefabAsset, item.position, item.rotation, parent);
                    newObj.transform.localScale = item.scale;
                    Rigidbody rb = newObj.GetComponent<Rigidbody>();
                    if (rb != null && !rb.isKinematic)
                    {
                        rb.linearVelocity = item.velocity;
                    }

                    // Health is restored only if the spawned object has a Destructable. Without
                    // one, the object is still registered and a warning is logged.
                    Destructable destructibleTarget = newObj.GetComponent<Destructable>();
                    if (destructibleTarget != null)
                    {
                        destructibleTarget.CurrentHealth = item.currentHealth;
                    }
                    else
                    {
                        Debug.LogWarning($"Saved destructible prefab '{newObj.name}' no longer implements Destructable.", newObj);
                    }

                    Register(newObj);
                }
                else
                {
                    Debug.LogWarning($"No configured prefab found for saved GUID '{item.guid}'.", this);
                }
            }
        }
    }
}
