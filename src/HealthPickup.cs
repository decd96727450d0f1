/*
 * Trigger pickup that calls RestoreHealth with heal on the scene's PlayerHealth. It is used up
 * only while that player is below maxHealth; at full health it stays.
 */
using UnityEngine;

namespace Sytatia
{
[RequireComponent(typeof(Rigidbody))]
public class HealthPickup : MonoBehaviour
{
    public int heal;
    private void Awake()
    {
       
    }
   
    private void OnTriggerEnter(Collider other)
    {
      if(other.GetComponentInParent<PlayerHealth>())
        {
            playerHealth = FindAnyObjectByType<PlayerHealth>();
            if(playerHealth.CurrentHealth() < playerHealth.maxHealth)
            {
                playerHealth.RestoreHealth(heal);
                gameObject.SetActive(false);
                    Destroy(gameObject);
            }
           
        }
    }
    PlayerHealth playerHealth;
}
}
