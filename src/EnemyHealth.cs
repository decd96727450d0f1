/*
 * Tracks one enemy's health pool and turns incoming DamageInfo into Damaged and Died events. Reset
 * and maximum-change helpers cover respawns and stat updates.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Authoritative enemy health. Hitboxes resolve a DamageInfo and this component owns the outcome.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class EnemyHealth : MonoBehaviour, IDamageable
    {
        [Header("Health")]
        [SerializeField, Min(0.01f)] private float maxHealth = 100f;

        [Header("Runtime (read-only)")]
        [SerializeField] private float currentHealth;
        [SerializeField] private bool isDead;

        public event Action<DamageInfo> Damaged;
        public event Action<DamageInfo> Died;

        public float MaxHealth => maxHealth;
        public float CurrentHealth => currentHealth;
        public bool IsDead => isDead;
        public DamageInfo LastDamage { get; private set; }

        private void Awake()
        {
            ResetHealth();
        }

        /// <summary>
        /// Ignored when the enemy is already dead or the amount is zero or negative. A killing hit
        /// raises Damaged before Died: 30 health taking 50 damage ends at 0, fires Damaged, then
        /// marks the enemy dead and fires Died once.
        /// </summary>
        public void ApplyDamage(DamageInfo damage)
        {
            if (isDead || damage.Amount <= 0f)
            {
                return;
            }

            LastDamage = damage;
            currentHealth = Mathf.Max(0f, currentHealth - damage.Amount);
            Damaged?.Invoke(damage);

            if (currentHealth > 0f)
            {
                return;
            }

            isDead = true;
            Died?.Invoke(damage);
        }

        /// <summary>
        /// Also clears LastDamage and the dead flag. Awake calls this, so every instance starts at
        /// full health.
        /// </summary>
        public void ResetHealth()
        {
            maxHealth = Mathf.Max(0.01f, maxHealth);
            currentHealth = maxHealth;
            isDead = false;
            LastDamage = default;
        }

        /// <summary>
        /// Sets the maximum health, either refilling current health or clamping it to the new maximum.
        /// </summary>
        public void SetMaximumHealth(float value, bool refillCurrentHealth)
        {
            maxHealth = Mathf.Max(0.01f, value);
            // isDead is left untouched, so refilling a dead enemy restores the number but not the
            // alive state; only ResetHealth does that.
            currentHealth = refillCurrentHealth ? maxHealth : Mathf.Min(currentHealth, maxHealth);
        }

        private void OnValidate()
        {
            maxHealth = Mathf.Max(0.01f, maxHealth);

            // In edit mode, current health mirrors the maximum so the inspector shows the starting
            // state.
            if (!Application.isPlaying)
            {
                currentHealth = maxHealth;
                isDead = false;
            }
        }
    }
}
