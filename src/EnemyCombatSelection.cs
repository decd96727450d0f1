using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Immutable snapshot supplied by the enemy AI each time it evaluates combat options.
    /// Angles are expressed in degrees from the enemy's forward direction.
    /// </summary>
    public readonly struct EnemyCombatSelectionContext
    {
        public readonly float TargetDistance;
        public readonly float TargetAngle;
        public readonly float CurrentTime;
        public readonly EnemyCapability Capabilities;
        public readonly EnemyCombatActionCategory SupportedCategories;

        public EnemyCombatSelectionContext(
            float targetDistance,
            float targetAngle,
            float currentTime,
            EnemyCapability capabilities,
            EnemyCombatActionCategory supportedCategories)
        {
            TargetDistance = Mathf.Max(0f, targetDistance);
            TargetAngle = Mathf.Clamp(targetAngle, 0f, 180f);
            CurrentTime = currentTime;
            Capabilities = capabilities;
            SupportedCategories = supportedCategories;
        }
    }

    /// <summary>
    /// Applies capability/category/range/angle/cooldown gates and priority-weighted random selection.
    /// Priority determines the eligibility tier; weight only controls choice within that tier.
    /// </summary>
    public sealed class EnemyCombatActionSelector
    {
        private readonly Dictionary<EnemyCombatActionConfig, float> nextAvailableTimes =
            new Dictionary<EnemyCombatActionConfig, float>();
        private readonly List<EnemyCombatActionConfig> topPriorityActions =
            new List<EnemyCombatActionConfig>();

        public bool TrySelect(
            IReadOnlyList<EnemyCombatActionConfig> actions,
            EnemyCombatSelectionContext context,
            out EnemyCombatActionConfig selectedAction)
        {
            selectedAction = null;
            topPriorityActions.Clear();
            if (actions == null) return false;

            // Rank first so an eligible higher-priority action suppresses lower ones with a larger ordinary weight.
            int topPriority = int.MinValue;
            for (int i = 0; i < actions.Count; i++)
            {
                EnemyCombatActionConfig action = actions[i];
                if (!IsEligible(action, context)) continue;
                if (action.SelectionPriority > topPriority)
                {
                    topPriority = action.SelectionPriority;
                    topPriorityActions.Clear();
                }
                if (action.SelectionPriority == topPriority) topPriorityActions.Add(action);
            }

            if (topPriorityActions.Count == 0) return false;
            selectedAction = SelectWeighted(topPriorityActions);
            return selectedAction != null;
        }

        /// <summary>
        /// Apply a configured interval after an action begins. A repeated selection extends the interval;
        /// this selector never serializes or shares cooldown state through its ScriptableObject action.
        /// </summary>
        public void MarkStarted(EnemyCombatActionConfig action, float startTime)
        {
            if (action == null) return;
            nextAvailableTimes[action] = startTime + action.Cooldown;
        }

        public void ClearCooldowns() => nextAvailableTimes.Clear();

        private bool IsEligible(
            EnemyCombatActionConfig action,
            EnemyCombatSelectionContext context)
        {
            if (action == null || action.SelectionWeight <= 0f) return false;
            if ((context.SupportedCategories & action.Category) == 0) return false;
            if ((context.Capabilities & action.RequiredCapabilities) != action.RequiredCapabilities) return false;
            if (context.TargetDistance < action.MinimumRange ||
                context.TargetDistance > action.MaximumRange) return false;
            if (context.TargetAngle > action.MaximumStartAngle) return false;

            return !nextAvailableTimes.TryGetValue(action, out float readyTime) ||
                   context.CurrentTime >= readyTime;
        }

        private static EnemyCombatActionConfig SelectWeighted(
            IReadOnlyList<EnemyCombatActionConfig> actions)
        {
            float totalWeight = 0f;
            for (int i = 0; i < actions.Count; i++) totalWeight += actions[i].SelectionWeight;
            if (totalWeight <= Mathf.Epsilon) return null;

            float targetWeight = Random.value * totalWeight;
            for (int i = 0; i < actions.Count; i++)
            {
                targetWeight -= actions[i].SelectionWeight;
                if (targetWeight <= 0f) return actions[i];
            }
            return actions[actions.Count - 1];
        }
    }
}
