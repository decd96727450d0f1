/*
 * Trigger pickup that refills ammo for a gun the player already holds. When a collider under a
 * PlayerHealth enters, it finds the GunStateMachine. If the configured gun is listed there and
 * below maxAmmo, it adds ammo on the shared GunScriptableObject asset and removes itself.
 * Otherwise it stays in the scene.
 */
using UnityEngine;

namespace Sytatia
{
[RequireComponent(typeof(Rigidbody))]
public class AmmoPickup : MonoBehaviour
{
    public int ammoCount;
      [SerializeField]  GunScriptableObject gun;
    private void Awake()
    {
       
    }
   
    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponentInParent<PlayerHealth>())
        {

            playerGun = FindAnyObjectByType<GunStateMachine>();
            if (playerGun.CurrentGuns.Contains(gun))
            {
                if (gun.AmmoConfig.currentAmmo < gun.AmmoConfig.maxAmmo)
                {
                    // The gun gets ammoCount or just the gap to the cap: max 30, current 25,
                    // ammoCount 10 gives +5.
                    if (gun.AmmoConfig.maxAmmo - gun.AmmoConfig.currentAmmo > ammoCount)
                    {
                        gun.AmmoConfig.currentAmmo += ammoCount;
                    }
                    else
                    {
                        gun.AmmoConfig.currentAmmo += gun.AmmoConfig.maxAmmo - gun.AmmoConfig.currentAmmo;
                    }
                    gameObject.SetActive(false);
                    Destroy(gameObject);
                }
            }

        }
    }
    GunStateMachine playerGun;
}
}
