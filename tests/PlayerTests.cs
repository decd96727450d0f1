/*
 * Tests walking, sprinting, crouching, falling, slopes, dashes and health by playing input script
 * lines in the host's level. Each test reads the root state from level.Movement.CurrentState and
 * the substate through SubState, and takes the horizontal speed from the body's velocity.
 * TakeTheBlades has to run before any dash test, since the dash needs the blades; FaceTheLedge
 * sets up a walk off the east ledge. UntilAirborne and Roots step one frame at a time to catch
 * state changes that fixed waits cannot time.
 */
using System.Collections.Generic;
using Sytatia.Example;
using UnityEngine;
using Xunit;

namespace Sytatia.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void MoveKeysWalkSprintAndStop()
        {
            Level level = Game.Start();

            // At 0.1 degree a unit, 1500 turns the view 150 degrees to the right before the walk;
            // speeds are compared to one decimal place: 6 when walking, 10 when sprinting.
            Game.Play("mouse 1500 0", "hold W", "seconds 0.3");
            Assert.IsType<PlayerWalkState>(SubState(level));
            Assert.Equal(6f, Speed(level), 1);

            Game.Play("hold LeftShift", "seconds 0.3");
            Assert.IsType<PlayerSprintState>(SubState(level));
            Assert.Equal(10f, Speed(level), 1);

            Game.Play("release W", "release LeftShift", "seconds 1");
            Assert.IsType<PlayerIdleState>(SubState(level));
            Assert.True(Speed(level) < 0.1f);
        }

        // Of the held inputs, sprint runs only while it went down last.
        [Fact]
        public void SprintHandsBackToWalkWhileAimWinsPriority()
        {
            Level level = Game.Start();
            Game.Play("mouse 1500 0", "hold W", "hold LeftShift", "frames 5");
            Assert.IsType<PlayerSprintState>(SubState(level));

            // Aim went down after sprint, so it takes priority and the move falls back to a walk;
            // once it is released, sprint is again the last held input.
            Game.Play("hold mouse1", "frames 5");
            Assert.IsType<PlayerWalkState>(SubState(level));

            Game.Play("release mouse1", "frames 5");
            Assert.IsType<PlayerSprintState>(SubState(level));
        }

        // Crouched under the low ceiling east of the spawn, the player stays down until out.
        [Fact]
        public void CrouchLowersThePlayerAndStaysUnderCover()
        {
            Level level = Game.Start();

            // Crouch halves the player's y scale, halves the walk speed to 3 and lowers the body
            // from 1.1 to 0.6.
            Game.Play("hold LeftCtrl", "hold D", "seconds 0.5");
            Assert.IsType<PlayerCrouchState>(SubState(level));
            Assert.Equal(0.5f, level.Player.transform.localScale.y);
            Assert.Equal(3f, Speed(level), 1);
            Assert.Equal(0.6f, level.Player.transform.position.y, 1);

            // LeftCtrl is released while the player is under the low ceiling (x 6.5 to 9.5), yet
            // the crouch holds.
            Game.Play("seconds 2", "release LeftCtrl", "release D", "frames 10");
            Assert.InRange(level.Player.transform.position.x, 6.5f, 9.5f);
            Assert.IsType<PlayerCrouchState>(SubState(level));

            // Walking back west to x < 6 clears the ceiling; the crouch ends there and scale and
            // height return to 1 and 1.1.
            Game.Play("hold A", "seconds 1", "release A");
            Assert.IsType<PlayerWalkState>(SubState(level));
            Assert.True(level.Player.transform.position.x < 6f);
            Assert.Equal(1f, level.Player.transform.localScale.y);
            Assert.Equal(1.1f, level.Player.transform.position.y, 1);
        }

        // Walking off the ledge east of the spawn falls and lands on the lower floor; the ramp
        // south-west of it is a slope (a crouch rides lower on it), and its top edge is left rising.
        [Fact]
        public void WalkingOffTheLedgeFallsThenLands()
        {
            Level level = Game.Start();
            FaceTheLedge();

            Game.Play("hold W");
            // With W held, Roots records Grounded, then Fall off the ledge, then Grounded again on
            // landing; afterwards the player rests at y = -1.9 on the lower floor.
            Assert.Equal(new[] { "PlayerGroundedState", "PlayerFallState", "PlayerGroundedState" }, Roots(level, 3));
            Game.Play("release W", "seconds 0.5");
            Assert.Equal(-1.9f, level.Player.transform.position.y, 1);

            // Game.Start resets the engine, so the slope part begins in a second, fresh world.
            level = Game.Start();
            Game.WalkTo(new Vector3(-6f, 0f, -10.3f));
            Game.Face(new Vector3(-20f, 0f, -10.3f));
            Game.Play("hold W", "seconds 0.5", "hold LeftCtrl", "frames 2");
            Assert.IsType<PlayerSlopeState>(level.Movement.CurrentState);
            // On the slope, crouching sets the ride height to the crouch slope height.
            Assert.Equal(level.Movement.CrouchSlopeHeight, level.Movement.RideHeight);

            Game.Play("release LeftCtrl");
            // Walking on past the ramp's top edge goes from slope to jump, then fall, then
            // grounded.
            Assert.Equal(new[] { "PlayerSlopeState", "PlayerJumpState", "PlayerFallState", "PlayerGroundedState" }, Roots(level, 4));
        }

        // Crouch only on the ground; held in the air, it starts on landing.
        [Fact]
        public void CrouchHeldInTheAirStartsOnLanding()
        {
            Level level = Game.Start();
            FaceTheLedge();
            Game.Play("hold W");
            UntilAirborne(level);

            Game.Play("hold LeftCtrl", "frames 5");
            Assert.IsType<PlayerFallState>(level.Movement.CurrentState);
            // In the air, a held crouch leaves the substate at walk; only the landing switches it
            // to a crouch.
            Assert.IsType<PlayerWalkState>(SubState(level));

            Game.Play("seconds 1", "release W");
            Assert.IsType<PlayerGroundedState>(level.Movement.CurrentState);
            Assert.IsType<PlayerCrouchState>(SubState(level));
        }

        [Fact]
        public void DashSpendsAChargeAndChargesComeBackOneByOne()
        {
            Level level = Game.Start();
            TakeTheBlades(level);
            Game.Play("mouse 1500 0");

            Game.Play("press Space");
            Assert.IsType<PlayerDashState>(SubState(level));
            Assert.Equal(20f, Speed(level), 1);
            // A dash runs at 20 and spends one of three charges.
            Assert.Equal(2, level.Blades.CurrentDashCharges);

            Game.Play("seconds 0.3", "press Space", "seconds 0.3");
            Assert.IsType<PlayerIdleState>(SubState(level));
            Assert.Equal(1, level.Blades.CurrentDashCharges);

            // The charges come back one at a time: two after 1.5 s and three 0.4 s later.
            Game.Play("seconds 1.5");
            Assert.Equal(2, level.Blades.CurrentDashCharges);
            Game.Play("seconds 0.4");
            Assert.Equal(3, level.Blades.CurrentDashCharges);

            // From a crouch it goes as far, and the player is crouched again after it.
            Game.Play("mouse 1800 0", "hold LeftCtrl", "seconds 0.3");
            Vector3 start = level.Player.transform.position;
            Game.Play("press Space", "seconds 0.5");
            Assert.IsType<PlayerCrouchState>(SubState(level));
            Assert.Equal(2, level.Blades.CurrentDashCharges);
            Assert.InRange(Vector3.Distance(start, level.Player.transform.position), 4f, 5f);
        }

        // The dash key wins over what is pressed with it.
        [Theory]
        [InlineData("W", "LeftShift")]
        [InlineData("LeftCtrl", "W")]
        [InlineData("S", "D")]
        public void DashIsTestedFirst(string key, string other)
        {
            Level level = Game.Start();
            TakeTheBlades(level);
            Game.Play("mouse 1500 0");

            // Both keys go down in the same script before Space, so the dash has to win over
            // whichever state those keys would start.
            Game.Play($"hold {key}", $"hold {other}", "press Space");

            Assert.IsType<PlayerDashState>(SubState(level));
        }

        [Fact]
        public void DashNeedsTheBlades()
        {
            Level level = Game.Start();

            // Without the blades, Space leaves the player idle and still.
            Game.Play("press Space", "frames 2");

            Assert.IsType<PlayerIdleState>(SubState(level));
            Assert.True(Speed(level) < 0.1f);
        }

        // A dash toward the wall stops short of it and ends there.
        [Fact]
        public void DashStopsShortOfTheWall()
        {
            Level level = Game.Start();
            TakeTheBlades(level);
            // The tighter 0.1 reach brings the player to rest at about x = -10; facing west, the
            // dash then ends between -11.65 and -11.5, short of the wall.
            Game.WalkTo(new Vector3(-9.5f, 0f, 2f), 0.1f);
            Game.Face(new Vector3(-20f, 0f, 2f));
            Assert.InRange(level.Player.transform.position.x, -10.6f, -9.6f);

            Game.Play("press Space", "frames 5");

            Assert.IsType<PlayerIdleState>(SubState(level));
            Assert.InRange(level.Player.transform.position.x, -11.65f, -11.5f);
        }

        // A dash in the air is counted against the airborne allowance until landing.
        [Fact]
        public void AnAirborneDashIsCountedUntilLanding()
        {
            Level level = Game.Start();
            TakeTheBlades(level);
            FaceTheLedge();
            Game.Play("hold W");
            UntilAirborne(level);

            // W is released so that only the dash moves the body; the airborne counter goes to 1
            // and returns to 0 after the landing.
            Game.Play("release W", "press Space");
            Assert.IsType<PlayerDashState>(SubState(level));
            Assert.Equal(1, level.Blades.AirborneDashesUsed);

            Game.Play("seconds 1.5");
            Assert.IsType<PlayerGroundedState>(level.Movement.CurrentState);
            Assert.Equal(0, level.Blades.AirborneDashesUsed);
        }

        // Damage and healing are clamped and shown on the HUD's health bar.
        [Theory]
        [InlineData(30f, 0f, 70f)]
        [InlineData(30f, 50f, 100f)]
        [InlineData(150f, 0f, 0f)]
        public void HealthTakesDamageAndHealsWithinItsRange(float damage, float heal, float expected)
        {
            Level level = Game.Start();

            level.Health.ApplyDamage(new DamageInfo(damage, DamageType.Slash, Vector3.zero, Vector3.back, Vector3.back, null, null));
            level.Health.RestoreHealth(heal);
            Game.Play("seconds 2.1");

            Assert.Equal(expected, level.Health.CurrentHealth());
            // The bar's fill is health over 100: 30 damage gives 70 and 0.70, 30 damage and 50
            // healing stop at 100, and 150 damage stops at 0.
            Assert.Equal(expected / 100f, level.HealthFront.fillAmount, 2);
        }

        // Walks into the blades 3 m north of the spawn and waits for the equip to end.
        static void TakeTheBlades(Level level)
        {
            Game.WalkTo(level.BladesPickup.transform.position);
            // The 0.6 s wait lets the equip started by the pickup finish before the test checks
            // that the blades are equipped.
            Game.Play("seconds 0.6");
            Assert.True(level.Blades.IsDualBladeEquipped);
        }

        // Walks past the pickups' row to (2.5, -4.5) and faces east, toward the ledge (x = 12).
        static void FaceTheLedge()
        {
            Game.WalkTo(new Vector3(2.5f, 0f, -4.5f));
            Game.Face(new Vector3(20f, 0f, -4.5f));
        }

        static void UntilAirborne(Level level)
        {
            // The loop steps while the root state is still grounded, for at most 400 frames; the
            // assertion then requires a fall, not just any airborne state.
            for (int frame = 0; frame < 400 && level.Movement.CurrentState is PlayerGroundedState; frame++)
                Game.Play("frames 1");
            Assert.IsType<PlayerFallState>(level.Movement.CurrentState);
        }

        // The player's root states, frame by frame, until that many have followed one another.
        static List<string> Roots(Level level, int count)
        {
            var roots = new List<string>();
            for (int frame = 0; frame < 400 && roots.Count < count; frame++)
            {
                Game.Play("frames 1");
                string name = level.Movement.CurrentState.GetType().Name;
                // A name is added only when it differs from the last one, so the frames G, G, F,
                // F, G give [G, F, G]; after 400 frames without enough changes the list is short
                // and the caller's comparison fails.
                if (roots.Count == 0 || roots[roots.Count - 1] != name)
                    roots.Add(name);
            }
            return roots;
        }

        static PlayerBaseState SubState(Level level) => level.Movement.CurrentState.CurrentSubstate();

        static float Speed(Level level)
        {
            Vector3 velocity = level.Body.linearVelocity;
            // The y component is left out, so falling or riding a slope does not count toward the
            // speed the tests compare.
            return new Vector2(velocity.x, velocity.z).magnitude;
        }
    }
}
