/*
 * Shared behaviour for the light and heavy slash states. Entry takes the attack intent queued by
 * the previous state, starts the blade swing in its direction and marks the context as slashing.
 * Updates steer the swing with look input and buffer one follow-up attack, and exit closes the
 * damage window, ends the swing and clears the slashing flags. Transitions wait for the slash to
 * finish or for a mid-animation cancel window, then use the buffered attack to chain into the next
 * slash.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaSlashStateBase")]
    public abstract class DualBladeSlashStateBase : DualBladeBaseState
    {
        private Vector2 slashInput;
        /// <summary>
        /// Only the first attack recognized during a slash is kept; hasBufferedNextAttack says
        /// whether this field currently holds one.
        /// </summary>
        private DualBladeAttackIntent bufferedNextAttack;
        private bool hasBufferedNextAttack;

        protected DualBladeSlashStateBase(DualBladeStateMachine currentContext, DualBladeStateFactory dualBladeStateFactory) : base(currentContext, dualBladeStateFactory)
        {
            IsRootState = true;
        }

        protected void EnterSlash(DualBladeAttackStrength attackStrength)
        {
            // Reset on every entry because the factory reuses one instance per state, so a buffer
            // left from an earlier slash would otherwise carry over.
            bufferedNextAttack = default;
            hasBufferedNextAttack = false;

            if (Ctx.TryConsumeAttackIntent(out DualBladeAttackIntent attackIntent, out bool chained))
            {
                slashInput = attackIntent.ReleaseInput;
            }
            else
            {
                // Without a queued intent, the current look input stands in for the release
                // direction and the slash still runs.
                slashInput = InputManager.Instance.LookInput;
                Debug.LogWarning("[DualBlade] Slash state entered without a recognized attack intent. Using current look input as a fallback.");
            }

            DualBladeSlashDirection direction = DualBladeAttackIntent.ClassifyDirection(slashInput);
            Ctx.BeginBladeAttack(attackStrength, direction);
            Ctx.dualBladeDriver.BeginSwing(slashInput, $"{attackStrength} Slash");
            Debug.Log($"[DualBlade] {attackStrength} slash started: " +
                      $"{direction} ({slashInput.x:F2}, " +
                      $"{slashInput.y:F2}).");
            Ctx.camStateMachine.SlowCam(true);
            // Passes along whether the consumed intent was queued as chained, which the buffered
            // transitions below always set.
            Ctx.PlayDualBladeAnimation(
                DualBladeAnimationType.Slash,
                true,
                chained
            );
            Ctx.isSlashing = true;
            Ctx.PlaySlashFeedback(attackStrength);
        }

        protected void UpdateSlash()
        {
            if (InputManager.Instance.attackIsPressed)
            {
                Ctx.dualBladeDriver.FeedInput(InputManager.Instance.LookInput);
            }

            // Once an attack is buffered, the && short-circuits, so TryRecognizeAttack is not
            // called again for the rest of this slash.
            if (!hasBufferedNextAttack &&
                Ctx.TryRecognizeAttack(out DualBladeAttackIntent nextAttack))
            {
                bufferedNextAttack = nextAttack;
                hasBufferedNextAttack = true;
            }
        }

        protected void ExitSlash()
        {
            Ctx.CloseDamageWindow();
            Ctx.dualBladeDriver.EndSwing();
            Ctx.camStateMachine.SlowCam(false);
            Ctx.ableToSlashInMiddleOfAnimation = false;
            Ctx.isSlashing = false;
        }

        protected void CheckSlashTransitions()
        {
            if (Ctx.isSlashing == false)
            {
                // After the slash, parry wins over a buffered attack. A buffered attack is
                // requeued as chained and its strength chooses the next slash, so a Heavy intent
                // leads to HeavySlash and anything else to LightSlash.
                if (InputManager.Instance.aimIsPressed)
                {
                    SwitchState(Factory.Parry());
                }
                else if (hasBufferedNextAttack)
                {
                    Ctx.QueueAttackIntent(
                        bufferedNextAttack,
                        isChained: true
                    );

                    SwitchState(
                        bufferedNextAttack.Strength ==
                        DualBladeAttackStrength.Heavy
                            ? Factory.HeavySlash()
                            : Factory.LightSlash()
                    );
                }
                else if (Ctx.IsInitialSlashQualified)
                {
                    SwitchState(Factory.HeavyCharge());
                }
                else if (InputManager.Instance.attackIsPressed)
                {
                    SwitchState(Factory.Ready());
                }
                else
                {
                    SwitchState(Factory.Idle());
                }
            }
            else if (Ctx.ableToSlashInMiddleOfAnimation)
            {
                // During the cancel window the order flips: a buffered attack is taken before
                // parry, and parry uses the priority sorter instead of the raw aim button. With
                // neither, the slash keeps playing.
                if (hasBufferedNextAttack)
                {
                    Ctx.QueueAttackIntent(bufferedNextAttack, isChained: true);
                    if (bufferedNextAttack.Strength == DualBladeAttackStrength.Heavy)
                    {
                        SwitchState(Factory.HeavySlash());
                    }
                    else
                    {
                        SwitchState(Factory.LightSlash());
                    }
                }
                else if (InputPrioritySorter.Instance.AimIsPriority())
                {
                    SwitchState(Factory.Parry());
                }
            }
        }
    }
}
