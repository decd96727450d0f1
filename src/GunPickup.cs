/*
 * Trigger pickup that gives the player a gun or, if the GunStateMachine already lists that gun,
 * tops up its ammo by at most ammoCount without passing maxAmmo. Unlike the ammo-only pickup, it
 * removes itself whenever a PlayerHealth collider enters, even when nothing changes.
 */
using UnityEngine;

namespace Sytatia
{
[RequireComponent(typeof(Rigidbody))]
public class GunPickup : MonoBehaviour
{
    [SerializeField] int ammoCount;
   [SerializeField] GunScriptableObject gun;
    GunStateMachine gunSelector;
    private void Awake()
    {
       
    }
   
    private void OnTriggerEnter(Collider other)
    {
        if(other.GetComponentInParent<PlayerHealth>())
        {
            
            gunSelector = FindAnyObjectByType<GunStateMachine>();
            if (!gunSelector.CurrentGuns.Contains(gun))
            {
                gunSelector.Pickup(gun);
            }
            else
            {
                if(gun.AmmoConfig.currentAmmo < gun.AmmoConfig.maxAmmo)
                {
                   // Example: max 12, current 10 and ammoCount 5 leave a gap of 2, so current
                   // becomes 12.
                   if(gun.AmmoConfig.maxAmmo - gun.AmmoConfig.currentAmmo > ammoCount)
                    {
                        gun.AmmoConfig.currentAmmo += ammoCount;
                    }
                   else
                    {
                        gun.AmmoConfig.currentAmmo += gun.AmmoConfig.maxAmmo - gun.AmmoConfig.currentAmmo;
                    }
                }
            }
             gameObject.SetActive(false);
                 Destroy(gameObject);
        }
    }
}
}
