/*
 * Holds the player's health as a resource source. Damage and healing go through SetHealth, which
 * clamps the value to 0..maxHealth and raises ResourceChanged only when the value really changes.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    public class PlayerHealth : MonoBehaviour, IDamageable, IPlayerResourceSource
    {
        [Header("Resource")]
        [SerializeField]
        PlayerResourceDefinition resourceDefinition;

        float health;

        [Header("Health")]
        public float maxHealth = 100f;

        public PlayerResourceDefinition ResourceDefinition => resourceDefinition;
        public float CurrentValue => health;
        public float MaximumValue => maxHealth;
        public bool IsResourceAvailable => isActiveAndEnabled;
        public event Action<IPlayerResourceSource> ResourceChanged;

        void Awake()
        {
            // Start then raises ResourceChanged, so widgets bound before that point show the full
            // value.
            health = maxHealth;
        }

        void Start()
        {
            NotifyResourceChanged();
        }

        public void TakeDamage(float damage)
        {
            SetHealth(health - damage);
        }

        public void ApplyDamage(DamageInfo damage)
        {
            TakeDamage(damage.Amount);
        }

        public void RestoreHealth(float healAmount)
        {
            SetHealth(health + healAmount);
        }

        public float CurrentHealth()
        {
            return health;
        }

        public void LoadData(PlayerHealthSaveData data)
        {
            // Loaded values pass through the same clamp, so a saved value above maxHealth is
            // capped.
            SetHealth(data.health);
        }

        public void SaveData(ref PlayerHealthSaveData data)
        {
            data.health = health;
        }

        void SetHealth(float value)
        {
            // For example, with maxHealth 100 and health 30, 50 damage clamps to 0 and 80 healing
            // clamps to 100. If the clamped result approximately equals the current health, no
            // event fires.
            float clamped = Mathf.Clamp(value, 0f, maxHealth);
            if (Mathf.Approximately(clamped, health))
            {
                return;
            }

            health = clamped;
            NotifyResourceChanged();
        }

        void NotifyResourceChanged()
        {
            ResourceChanged?.Invoke(this);
        }
    }
}
