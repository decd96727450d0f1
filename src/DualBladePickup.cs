/*
 * Trigger pickup for a dual blade. A collider under a PlayerStateMachine makes it look up the
 * DualBladeStateMachine and hand over the configured blade only when none is active. The pickup is
 * removed either way.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.Serialization;

namespace Sytatia
{
[RequireComponent(typeof(Rigidbody))]
[MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaPickup")]
public class DualBladePickup : MonoBehaviour
{
    /// <summary>
    /// Keeps values serialized under the old field name.
    /// </summary>
    [FormerlySerializedAs("katana")]
      [SerializeField]  DualBladeScriptableObject dualBlade;
    DualBladeStateMachine weaponSelector;
    private void Awake()
    {
       
    }
   
    private void OnTriggerEnter(Collider other)
    {
        if(other.GetComponentInParent<PlayerStateMachine>())
        {
            weaponSelector = FindAnyObjectByType<DualBladeStateMachine>();
            if(weaponSelector.ActiveDualBladeScriptable == null)
            {
                weaponSelector.Pickup(dualBlade);
                
            }
            gameObject.SetActive(false);
                 Destroy(gameObject);
        }
    }
}
}
