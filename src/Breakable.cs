/*
 * Tracks health for a scene object and breaks it once health reaches zero or an instant-break
 * damage category lands. ApplyDamage, TakeDamage and Destruct all lead to Break. Break sets
 * IsBroken, runs the OnBreak hook for subclasses, raises Broken and can destroy the GameObject;
 * after that every entry point returns early.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    [DisallowMultipleComponent]
    public class Breakable : MonoBehaviour, Destructable, IDamageable
    {
        [Header("Health")]
        [SerializeField, Min(0f)] private float maxHealth = 15f;
        [SerializeField, Min(0f)] private float currentHealth = 15f;

        [Header("Break Rules")]
        [Tooltip("Damage categories allowed to affect this object. Combined incoming flags match when any allowed flag overlaps.")]
        [SerializeField] private DamageType acceptedDamageTypes = ~DamageType.None;
        [Tooltip("Allowed damage categories that break this object immediately, regardless of remaining health.")]
        [SerializeField] private DamageType instantBreakDamageTypes = DamageType.None;
        [Tooltip("Individual hits below this amount are ignored.")]
        [SerializeField, Min(0f)] private float minimumDamagePerHit = 0f;

        [Header("After Breaking")]
        [Tooltip("Destroys the intact root after all attached break actions have run. Disable this for mesh-swap behaviors.")]
        [SerializeField] private bool destroyObjectOnBreak = true;

        public event Action<DamageInfo> Broken;

        public float MaxHealth => maxHealth;
        public bool IsBroken { get; private set; }

        public float CurrentHealth
        {
            get => currentHealth;
            // With maxHealth 15, setting 20 stores 15 and setting -3 stores 0; reaching zero
            // through this setter does not break the object.
            set => currentHealth = Mathf.Clamp(value, 0f, maxHealth);
        }

        public virtual void ApplyDamage(DamageInfo damage)
        {
            // With minimumDamagePerHit at 5, a 4-point hit is dropped whole rather than reduced.
            if (IsBroken || damage.Amount <= 0f || damage.Amount < minimumDamagePerHit || !Accepts(damage.Type))
                return;

            // Any overlap breaks at once, so a combined Impact and Slash hit breaks the object if
            // either flag is listed.
            if (damage.Type != DamageType.None && (instantBreakDamageTypes & damage.Type) != 0)
            {
                currentHealth = 0f;
                Break(damage);
                return;
            }

            currentHealth = Mathf.Max(0f, currentHealth - damage.Amount);
            if (currentHealth <= 0f)
                Break(damage);
        }

        // Compatibility path for systems that predate typed damage.
        public void TakeDamage(float damage)
        {
            // Only IsBroken and a positive amount are checked here; type, acceptance and the
            // per-hit minimum do not apply.
            if (IsBroken || damage <= 0f)
                return;

            currentHealth = Mathf.Max(0f, currentHealth - damage);
            if (currentHealth <= 0f)
                Break(new DamageInfo(damage, DamageType.None, transform.position, Vector3.zero, Vector3.zero, null, null));
        }

        public void Destruct(Vector3 position)
        {
            if (IsBroken)
                return;

            currentHealth = 0f;
            Break(new DamageInfo(0f, DamageType.None, position, Vector3.zero, Vector3.zero, null, null));
        }

        public void Break(DamageInfo cause)
        {
            if (IsBroken)
                return;

            // Set before the hook and the event, so a Broken listener or OnBreak that damages this
            // object again cannot break it twice.
            IsBroken = true;
            currentHealth = 0f;
            OnBreak(cause);
            Broken?.Invoke(cause);
            // Runs after OnBreak and the listeners, so they still see the intact object.
            if (destroyObjectOnBreak) Destroy(gameObject);
        }

        protected virtual void OnBreak(DamageInfo cause)
        {
        }

        private bool Accepts(DamageType damageType)
        {
            return damageType != DamageType.None && (acceptedDamageTypes & damageType) != 0;
        }

        private void OnValidate()
        {
            maxHealth = Mathf.Max(0f, maxHealth);
            currentHealth = Mathf.Clamp(currentHealth, 0f, maxHealth);
            minimumDamagePerHit = Mathf.Max(0f, minimumDamagePerHit);
        }
    }
}
