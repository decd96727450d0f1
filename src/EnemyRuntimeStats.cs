/*
 * Serializable value type holding an enemy's base or evolved numbers: health, movement, turning,
 * and melee damage, attack speed and stagger multipliers. The constructor floors every field, and
 * Apply and Sanitized both build new values through it, so their results always stay within the
 * floors.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    [Serializable]
    public struct EnemyRuntimeStats
    {
        [SerializeField, Min(0.01f)] private float maximumHealth;
        [SerializeField, Min(0f)] private float groundMoveSpeed;
        [SerializeField, Min(0f)] private float sprintSpeed;
        [SerializeField, Min(0f)] private float turnSpeed;
        [SerializeField, Min(0f)] private float meleeDamageMultiplier;
        /// <summary>
        /// Kept at 0.01 or above; EnemyMeleeExecutor divides phase durations by this value.
        /// </summary>
        [SerializeField, Min(0.01f)] private float attackSpeedMultiplier;
        [SerializeField, Min(0f)] private float staggerDurationMultiplier;

        public float MaximumHealth => maximumHealth;
        public float GroundMoveSpeed => groundMoveSpeed;
        public float SprintSpeed => sprintSpeed;
        public float TurnSpeed => turnSpeed;
        public float MeleeDamageMultiplier => meleeDamageMultiplier;
        public float AttackSpeedMultiplier => attackSpeedMultiplier;
        public float StaggerDurationMultiplier => staggerDurationMultiplier;

        public static EnemyRuntimeStats Default => new EnemyRuntimeStats(
            maximumHealth: 100f,
            groundMoveSpeed: 3.5f,
            sprintSpeed: 6f,
            turnSpeed: 360f,
            meleeDamageMultiplier: 1f,
            attackSpeedMultiplier: 1f,
            staggerDurationMultiplier: 1f);

        public EnemyRuntimeStats(
            float maximumHealth,
            float groundMoveSpeed,
            float sprintSpeed,
            float turnSpeed,
            float meleeDamageMultiplier,
            float attackSpeedMultiplier,
            float staggerDurationMultiplier)
        {
            this.maximumHealth = Mathf.Max(0.01f, maximumHealth);
            this.groundMoveSpeed = Mathf.Max(0f, groundMoveSpeed);
            this.sprintSpeed = Mathf.Max(0f, sprintSpeed);
            this.turnSpeed = Mathf.Max(0f, turnSpeed);
            this.meleeDamageMultiplier = Mathf.Max(0f, meleeDamageMultiplier);
            this.attackSpeedMultiplier = Mathf.Max(0.01f, attackSpeedMultiplier);
            this.staggerDurationMultiplier = Mathf.Max(0f, staggerDurationMultiplier);
        }

        /// <summary>
        /// Each stat passes through its matching EnemyStatModifiers method, and the constructor
        /// re-floors the result, so a modifier that drives a speed negative yields 0. The receiver
        /// itself is not changed.
        /// </summary>
        public EnemyRuntimeStats Apply(EnemyStatModifiers modifiers)
        {
            return new EnemyRuntimeStats(
                modifiers.ApplyMaximumHealth(maximumHealth),
                modifiers.ApplyGroundMoveSpeed(groundMoveSpeed),
                modifiers.ApplySprintSpeed(sprintSpeed),
                modifiers.ApplyTurnSpeed(turnSpeed),
                modifiers.ApplyMeleeDamage(meleeDamageMultiplier),
                modifiers.ApplyAttackSpeed(attackSpeedMultiplier),
                modifiers.ApplyStaggerDuration(staggerDurationMultiplier));
        }

        /// <summary>
        /// Serialized fields are written directly on load, bypassing the constructor, so this
        /// rebuilds the value to restore the floors. A default struct with all zeros comes back
        /// with health 0.01, attack speed 0.01 and the rest at 0.
        /// </summary>
        public EnemyRuntimeStats Sanitized()
        {
            return new EnemyRuntimeStats(
                maximumHealth,
                groundMoveSpeed,
                sprintSpeed,
                turnSpeed,
                meleeDamageMultiplier,
                attackSpeedMultiplier,
                staggerDurationMultiplier);
        }
    }
}
