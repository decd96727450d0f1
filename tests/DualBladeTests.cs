/*
 * Drives the dual blades through Game.Start, Game.Play input scripts and Engine.Step, then reads
 * the Level's blades state, arms animator, health values and block cells. The behaviours checked
 * are equipping, light and heavy slashes, chaining, blocking, parrying, recoil and stowing. Each
 * test starts a fresh level. The helpers Armed and AtTheBrawler hold W for fixed times, so later
 * steps begin from a known position and state. Until steps frame by frame with a 900-frame bound,
 * so a condition that never comes true fails the test instead of hanging it.
 */
using System;
using Sytatia.Example;
using UnityEngine;
using Xunit;

namespace Sytatia.Tests
{
    /// <summary>
    /// The dual blades, played through the host's level and input script:
    /// the pickup lies 3 m ahead of the spawn and the brawler 9 m ahead.
    /// </summary>
    public class DualBladeTests
    {
        // An attack click: the button down a few frames and up again, without moving the mouse.
        static readonly string[] Click = { "hold mouse0", "frames 2", "release mouse0" };

        // Walks through the pickup and waits for the equip to finish; the player stands 3.7 m ahead.
        static Level Armed()
        {
            Level level = Game.Start();
            Game.Play("hold W", "seconds 0.5", "release W", "seconds 0.5");
            // Fails here rather than in a later assert if half a second of walking and half a
            // second of waiting no longer reach the pickup and finish the equip.
            Assert.True(level.Blades.fullyEquipped);
            return level;
        }

        // Walks on with the blades until the brawler stops the player, about a metre in front of it.
        static Level AtTheBrawler()
        {
            Level level = Game.Start();
            // Holding W for 1.5 s carries the player over the pickup 3 m ahead and on towards the
            // brawler; the position is read 0.3 s after the release.
            Game.Play("hold W", "seconds 1.5", "release W", "seconds 0.3");
            // 7.9 to 8.3 m is the accepted stopping band in front of the brawler at 9 m; a change
            // to walking speed or to the brawler's size shows up here first.
            Assert.InRange(level.Player.transform.position.z, 7.9f, 8.3f);
            return level;
        }

        /// <summary>
        /// done is checked before every step, so a condition that already holds costs no frames. It
        /// is called once more for the final assert, so it must be harmless to repeat; the rock
        /// search in the perfect-parry test is.
        /// </summary>
        static void Until(Func<bool> done)
        {
            for (int frame = 0; frame < 900 && !done(); frame++)
                Engine.Step();
            Assert.True(done());
        }

        /// <summary>
        /// Returns the bare class name, which the tests compare with nameof of the expected state
        /// class, so a renamed state class stays in step.
        /// </summary>
        static string State(Level level) => level.Blades.CurrentState.GetType().Name;

        // The arms' animator state on the blades' layer, or the one it is blending to.
        static bool Playing(Level level, string animatorState)
        {
            // Only layer 0 is read. Taking the next state during a transition lets an assert pass
            // as soon as the blend towards a new clip begins.
            Animator arms = level.Blades.anim;
            return (arms.IsInTransition(0) ? arms.GetNextAnimatorStateInfo(0) : arms.GetCurrentAnimatorStateInfo(0))
                .IsName(animatorState);
        }

        /// <summary>
        /// A cell counts as lit when its green channel is above 0.5, so the guard's charge is read
        /// from the cells' colour; a full guard gives 3 and a spent one 0.
        /// </summary>
        static int LitCells(UnityEngine.UI.Image[] cells) =>
            Array.FindAll(cells, cell => cell.color.g > 0.5f).Length;

        [Fact]
        public void WalkingIntoThePickupEquipsTheBladesAndTheEndEquipEventFinishesIt()
        {
            Level level = Game.Start();
            Game.Play("hold W");
            // The test waits on IsDualBladeEquipped, which holds before fullyEquipped does, so the
            // asserts below see the moment between equipping and the end of the equip clip.
            Until(() => level.Blades.IsDualBladeEquipped);
            Game.Play("release W");

            // The comparison is == null rather than Assert.Null because a destroyed Unity object
            // is still a C# reference but compares equal to null.
            Assert.True(level.BladesPickup == null);
            Assert.Equal(Arsenal.WeaponMode.DualBlade, level.Arsenal.currentMode);
            Assert.Equal(Scenes.Assets.BladeCrosshair, level.Crosshair.sprite);
            Assert.Equal(3, level.Blades.CurrentDashCharges);
            Assert.True(Playing(level, "equip_DualBlade"));
            // Right after equipping, the equip clip is still playing and the blades cannot yet
            // count as fully equipped; the next 0.3 s lets the clip's end event arrive.
            Assert.False(level.Blades.fullyEquipped);

            Game.Play("seconds 0.3");
            Assert.True(level.Blades.fullyEquipped);
        }

        [Fact]
        public void OnlyTheAnimatorsEndEquipEventLetsTheBladesAttack()
        {
            Level level = Game.Start();
            Game.Play("hold W");
            Until(() => level.Blades.IsDualBladeEquipped);
            // The attack is held through the equip, so the test can also check where a held attack
            // leads once the equip ends.
            Game.Play("release W", "hold mouse0", "frames 5");

            // An EndEquip call that the animator did not fire from the equip clip is refused.
            level.Blades.EndEquip(new AnimationEvent { functionName = "EndEquip" });
            Assert.False(level.Blades.fullyEquipped);
            Assert.Equal(nameof(DualBladeIdleState), State(level));

            // When the animator's own event arrives within 0.3 s, the still-held attack moves the
            // blades to Ready with no new press.
            Game.Play("seconds 0.3");
            Assert.True(level.Blades.fullyEquipped);
            Assert.Equal(nameof(DualBladeReadyState), State(level));
        }

        [Fact]
        public void ASecondPickupIsUsedUpAndTheHeldBladesAreKept()
        {
            Level level = Game.Start();
            // The copy lies at z = 5, past the original pickup 3 m ahead, so the player already
            // carries the blades when walking into it.
            GameObject second = UnityEngine.Object.Instantiate(level.BladesPickup, new Vector3(0f, 1f, 5f), Quaternion.identity);
            Game.Play("hold W");
            // Waiting until the copy is destroyed shows that the second pickup was used up, not
            // just walked past.
            Until(() => second == null);
            Game.Play("release W");

            Assert.True(level.Blades.IsDualBladeEquipped);
            Assert.True(level.Blades.fullyEquipped);
        }

        [Fact]
        public void AClickWithoutMouseMotionPlaysTheLightSlashAndHurtsTheBrawlerOnce()
        {
            Level level = AtTheBrawler();
            Game.Play(Click);
            // Click ends with the release; two frames later the light slash is running.
            Game.Play("frames 2");
            Assert.Equal(nameof(DualBladeLightSlashState), State(level));
            Assert.True(Playing(level, "right_slash_DualBlade"));

            Game.Play("seconds 0.5");
            // The brawler starts at 100, so 80 means a single light slash of 20 within the half
            // second.
            Assert.Equal(80f, level.Brawler.Health.CurrentHealth);
            Assert.Equal(nameof(DualBladeIdleState), State(level));
        }

        [Theory]
        [InlineData(60, 0, DualBladeSlashDirection.Right, "right_slash_DualBlade")]
        [InlineData(-60, 0, DualBladeSlashDirection.Left, "left_slash_DualBlade")]
        [InlineData(40, 40, DualBladeSlashDirection.UpRight, "up_right_slash_DualBlade")]
        [InlineData(-40, 40, DualBladeSlashDirection.UpLeft, "up_left_slash_DualBlade")]
        [InlineData(40, -40, DualBladeSlashDirection.DownRight, "down_right_slash_DualBlade")]
        [InlineData(-40, -40, DualBladeSlashDirection.DownLeft, "down_left_slash_DualBlade")]
        [InlineData(0, -60, DualBladeSlashDirection.Down, "down_slash_DualBlade")]
        public void AHeldAttackWithAFlickAndAReversalSlashesHeavyInTheReversalsDirection(
            int dx, int dy, DualBladeSlashDirection direction, string animatorState)
        {
            Level level = AtTheBrawler();
            // The flick goes opposite to the wanted direction, and the reversal then sets the
            // slash direction. For example, dx = 40, dy = -40 flicks up-left, enters HeavyCharge,
            // then reverses down-right into a DownRight heavy slash.
            Game.Play("hold mouse0", $"mouse {-dx} {-dy} 3");
            Assert.Equal(nameof(DualBladeHeavyChargeState), State(level));

            Game.Play($"mouse {dx} {dy} 3");
            Assert.Equal(nameof(DualBladeHeavySlashState), State(level));
            Assert.Equal(direction, level.Blades.CurrentSlashDirection);
            Assert.True(Playing(level, animatorState));

            Game.Play("release mouse0", "seconds 0.5");
            // 60 left from 100 is 40 taken, twice the 20 of a light slash.
            Assert.Equal(60f, level.Brawler.Health.CurrentHealth);
        }

        [Fact]
        public void AFlickReleasedWithoutAReversalSlashesLight()
        {
            Level level = AtTheBrawler();
            // A 60-unit flick right, then still frames and a release: without a reversal, the held
            // attack resolves as a light slash.
            Game.Play("hold mouse0", "mouse 60 0 3", "mouse 0 0 3", "release mouse0", "frames 2");
            Assert.Equal(nameof(DualBladeLightSlashState), State(level));

            Game.Play("seconds 0.5");
            Assert.Equal(80f, level.Brawler.Health.CurrentHealth);
        }

        [Fact]
        public void AHeavySlashPushesALooseBodyAwayAndAlongTheSlash()
        {
            // The box rests on its pedestal 4 m west of the spawn: stand 1.3 m east of it, facing it.
            Level level = Armed();
            // The first walk lines the player up on z = -0.35 at x = 0, so the second is a
            // straight move west to x = -2.6.
            Game.WalkTo(new Vector3(0f, 1.1f, -0.35f));
            Game.WalkTo(new Vector3(-2.6f, 1.1f, -0.35f));
            Rigidbody box = level.Box.GetComponent<Rigidbody>();
            // The half second lets the player settle first. A left flick followed by a right
            // reversal makes a heavy slash to the right, and six frames later the box is checked.
            Game.Play("seconds 0.5", "hold mouse0", "mouse -60 0 3", "mouse 60 0 3", "frames 6");

            // Facing west, away is -x and the player's right is +z.
            Assert.True(box.linearVelocity.x < -1f, box.linearVelocity.ToString());
            // Both components must pass 1 m/s, so the box is pushed both away from the player and
            // along the slash, not in only one of these directions.
            Assert.True(box.linearVelocity.z > 1f, box.linearVelocity.ToString());
        }

        [Fact]
        public void ASecondClickDuringTheSlashChainsTheNextSlash()
        {
            Level level = AtTheBrawler();
            Game.Play(Click);
            Game.Play("frames 3");
            // Three frames after the first click the first swing is still under way, so the second
            // click arrives during it.
            Game.Play(Click);

            // The chain window opens a quarter second into the swing, before it ends.
            Game.Play("seconds 0.2");
            // AttackSequence reads 2 once the second slash of the chain has started.
            Assert.Equal(2u, level.Blades.AttackSequence);
            Assert.Equal(nameof(DualBladeLightSlashState), State(level));

            Game.Play("seconds 0.5");
            // Two light slashes of 20 each take the brawler from 100 to 60.
            Assert.Equal(60f, level.Brawler.Health.CurrentHealth);
        }

        [Fact]
        public void HoldingTheAttackAfterAHeavySlashChargesUntilItIsReleased()
        {
            Level level = AtTheBrawler();
            // The left-then-right reversal fires a heavy slash. With the attack still held half a
            // second later, the blades are back in HeavyCharge, showing the ready clip.
            Game.Play("hold mouse0", "mouse -30 0 3", "mouse 30 0 3", "seconds 0.5");
            Assert.Equal(nameof(DualBladeHeavyChargeState), State(level));
            Assert.True(Playing(level, "ready_DualBlade"));

            Game.Play("release mouse0", "frames 2");
            // Releasing from that charge with no new flick returns to Idle instead of starting
            // another slash.
            Assert.Equal(nameof(DualBladeIdleState), State(level));
        }

        [Fact]
        public void HoldingAimBlocksTheClawUntilTheGuardBreaksThenTheGuardRecovers()
        {
            Level level = AtTheBrawler();
            // The aim button, mouse1, is the block: two frames in, the blades are in Parry with
            // all three guard cells lit.
            Game.Play("hold mouse1", "frames 2");
            Assert.Equal(nameof(DualBladeParryState), State(level));
            Assert.Equal(3, LitCells(level.BlockCells));

            // Three claws land on the guard at 35 % of their 10 damage, then the guard is used up.
            Game.Play("seconds 4.5");
            // Each guarded claw costs 35 % of 10, that is 3.5, so three of them give 100 - 10.5 =
            // 89.5.
            Assert.Equal(89.5f, level.Health.CurrentHealth(), 2);
            Assert.Equal(0, LitCells(level.BlockCells));

            Game.Play("seconds 1.5");
            // With the guard spent, the next claw lands in full: 89.5 - 10 = 79.5.
            Assert.Equal(79.5f, level.Health.CurrentHealth(), 2);

            Game.Play("release mouse1", "seconds 1.6");
            // After the block is let go, 1.6 s of rest refills one cell.
            Assert.Equal(1, LitCells(level.BlockCells));
        }

        [Fact]
        public void AClawFromBehindIsNotBlocked()
        {
            Level level = AtTheBrawler();
            // 1800 mouse units turn the player 180°, since 900 turn 90° in the camera tests, so
            // the claw arrives from behind while the block is held.
            Game.Play("mouse 1800 0", "hold mouse1", "seconds 1");
            Assert.Equal(nameof(DualBladeParryState), State(level));
            // One unblocked claw: 100 - 10 = 90.
            Assert.Equal(90f, level.Health.CurrentHealth(), 2);
        }

        [Fact]
        public void BlockingJustBeforeTheClawLandsParriesItAndStaggersTheBrawler()
        {
            Level level = AtTheBrawler();
            var claw = level.Brawler.GetComponent<EnemyMeleeExecutor>();
            Until(() => claw.CurrentPhase == EnemyMeleeExecutionPhase.Ready);
            // Waiting for Ready first and then Startup catches the start of a fresh claw, not one
            // already under way.
            Until(() => claw.CurrentPhase == EnemyMeleeExecutionPhase.Startup);
            float health = level.Health.CurrentHealth();
            // The block is raised 0.3 s into the startup and held 0.2 s, so it comes up just
            // before the claw lands.
            Game.Play("seconds 0.3", "hold mouse1", "seconds 0.2");

            // Unchanged health means the parry stopped the whole claw, unlike a guard block, which
            // lets 35 % through.
            Assert.Equal(health, level.Health.CurrentHealth());
            Assert.Equal("Staggered", level.Brawler.CurrentActionState.CurrentSubstate().DebugName);
            // A field of view above 65, past the default of 60, is the parry's kick on the camera.
            Assert.True(level.Camera.fieldOfView > 65f);
        }

        [Fact]
        public void APerfectParrySendsAThrownRockBackAtTheThrower()
        {
            Level level = Armed();
            // The 1.5 s wait after arriving comes before the search starts, so the search looks
            // only at rocks that are armed from then on.
            Game.WalkTo(new Vector3(-4f, 1.1f, 9f));
            Game.Play("seconds 1.5");
            Rigidbody rock = null;
            // Every frame, each armed source whose name starts with Rock is checked and rock keeps
            // the last match. The wait ends once that rock is within 2.5 m of the camera.
            Until(() =>
            {
                foreach (var source in UnityEngine.Object.FindObjectsByType<VelocityImpactDamageSource>())
                    if (source.IsArmed && source.name.StartsWith("Rock"))
                        rock = source.GetComponent<Rigidbody>();
                return rock != null && Vector3.Distance(rock.position, level.Camera.transform.position) < 2.5f;
            });
            float health = level.Health.CurrentHealth();
            // The block goes up only with the rock that close. Health unchanged and the thrower
            // below its 60 maximum show the rock went back to the thrower.
            Game.Play("hold mouse1", "seconds 1.5");

            Assert.Equal(health, level.Health.CurrentHealth());
            Assert.True(level.Thrower.Health.CurrentHealth < 60f);
        }

        [Fact]
        public void ASlashTheBrawlerParriesRecoilsForItsRecoveryTime()
        {
            Level level = AtTheBrawler();
            var guard = level.Brawler.GetComponent<EnemyDefense>();
            Until(() => guard.CurrentMode == EnemyDefenseMode.Guarding);
            // The test waits until the brawler guards, then three more frames, so the click's
            // slash meets the guard.
            Game.Play("frames 3");
            Game.Play(Click);
            Until(() => State(level) == nameof(DualBladeParriedRecoilState));
            // The brawler keeps its full 100, so the parried slash did no damage.
            Assert.Equal(100f, level.Brawler.Health.CurrentHealth);

            Game.Play("seconds 0.25");
            Assert.Equal(nameof(DualBladeParriedRecoilState), State(level));

            // Still recoiling after 0.25 s and in Idle 0.15 s later: the recoil lasts between 0.25
            // and 0.4 s.
            Game.Play("seconds 0.15");
            Assert.Equal(nameof(DualBladeIdleState), State(level));
        }

        [Theory]
        [InlineData("hold LeftShift", "release LeftShift")]
        [InlineData("press Space", "frames 1")]
        public void SprintingOrDashingStowsTheBladesUntilItEnds(string start, string end)
        {
            Level level = Armed();
            // 1800 units turn the player round before walking, so the walk heads away from the
            // brawler; start then begins the sprint or the dash.
            Game.Play("mouse 1800 0", "hold W", start, "frames 2");
            Assert.Equal(nameof(DualBladeStowState), State(level));
            Assert.True(Playing(level, "stow_DualBlade"));

            // For the sprint, end releases Shift; for the dash, it is one more frame. Half a
            // second after stopping, the blades are back in Idle.
            Game.Play(end, "release W", "seconds 0.5");
            Assert.Equal(nameof(DualBladeIdleState), State(level));
        }
    }
}
