/*
 * Drives the glove through the level with input script lines and checks its state machine, the box
 * it acts on and what that box and the blast do to the brawler. Each test starts a fresh world
 * through Game.Start, plays lines such as "press F", "frames 3" or "seconds 1", and reads the
 * glove's root state and substate by their type names. FacingTheBox and HoldingTheBox build on
 * each other to set up a box in view or in the hand. Until steps the engine one frame at a time
 * for conditions that a fixed wait cannot time reliably.
 */
using System;
using Sytatia.Example;
using UnityEngine;
using Xunit;

namespace Sytatia.Tests
{
    /// <summary>
    /// The glove on the F key, played through the host's level and input script:
    /// the box rests on a pedestal 4 m west of the spawn, the brawler stands 9 m north.
    /// </summary>
    public class GloveTests
    {
        /// <summary>
        /// The second press comes three frames after the first, well inside the double-tap window,
        /// so the input reports one double tap and no taps; InputTests shows a five-frame gap still
        /// gives a double tap, while an eighteen-frame gap gives two taps.
        /// </summary>
        static readonly string[] DoubleTap = { "press F", "frames 3", "press F" };

        // Turns west, toward the box on its pedestal.
        static Level FacingTheBox()
        {
            Level level = Game.Start();
            // At 0.1 degree a unit, -900 turns the view 90 degrees left, from the spawn's
            // northward view (the brawler lies straight ahead) to the box in the west.
            Game.Play("mouse -900 0", "frames 2");
            return level;
        }

        // Attracts the box into the hand.
        static Level HoldingTheBox()
        {
            // HoldingTheBox runs on top of FacingTheBox, so the box is already in view when the
            // double tap lands.
            Level level = FacingTheBox();
            Game.Play(DoubleTap);
            Game.Play("seconds 1");
            // The hold is checked here, so a slow attraction fails the setup and not the test that
            // uses it.
            Assert.Equal(nameof(GloveHoldState), Substate(level));
            return level;
        }

        /// <summary>
        /// done is checked before every step and once more at the end, so a condition still unmet
        /// after 900 frames fails the test instead of looping forever.
        /// </summary>
        static void Until(Func<bool> done)
        {
            for (int frame = 0; frame < 900 && !done(); frame++)
                Engine.Step();
            Assert.True(done());
        }

        static string State(Level level) => level.Glove.CurrentState.GetType().Name;

        /// <summary>
        /// The null-conditional gives null when the root state has no substate, and null never
        /// equals a nameof string.
        /// </summary>
        static string Substate(Level level) => level.Glove.CurrentState.CurrentSubstate()?.GetType().Name;

        static MaterialPropertyBlock Tint(GameObject body)
        {
            var block = new MaterialPropertyBlock();
            // An empty property block means the renderer carries no per-object override, which the
            // tint test takes as untinted.
            body.GetComponent<Renderer>().GetPropertyBlock(block);
            return block;
        }

        [Fact]
        public void AGestureRaisesTheGloveAndItLowersItselfAfterItsIdleWait()
        {
            Level level = Game.Start();
            Game.Play("hold W", "seconds 0.5", "release W", "seconds 0.5");
            Animator arms = level.Blades.anim;
            // The "Glove" animator layer is looked up by name once; its weight is 1 while the
            // glove is raised and 0 once it is lowered.
            int layer = arms.GetLayerIndex("Glove");
            Assert.True(level.Blades.LeftBladeModel.activeSelf);

            // Holding F for 0.6 s passes the 0.3 s hold time, so the glove rises and starts a
            // charge instead of waiting for a tap.
            Game.Play("hold F", "seconds 0.6");
            Assert.Equal(nameof(GloveEquippedState), State(level));
            Assert.Equal(1f, arms.GetLayerWeight(layer));
            Assert.False(level.Blades.LeftBladeModel.activeSelf);

            // The blast is fired and done; the glove stays up until a second has passed since it rose.
            Game.Play("release F", "seconds 0.5");
            Assert.Equal(nameof(GloveIdleState), Substate(level));

            // Two seconds after the release, the idle wait and the lowering are both over: the
            // layer weight is back at 0, the layer sits on its empty state and the blade shows
            // again.
            Game.Play("seconds 1.5");
            Assert.Equal(nameof(GloveUnequippedState), State(level));
            Assert.Equal(0f, arms.GetLayerWeight(layer));
            Assert.True(arms.GetCurrentAnimatorStateInfo(layer).IsName("empty_Glove"));
            Assert.True(level.Blades.LeftBladeModel.activeSelf);

            // A tap only raises it; a tap that lands while it lowers raises it again.
            Game.Play("press F");
            Until(() => Substate(level) == nameof(GloveEquippingState));
            Until(() => Substate(level) == nameof(GloveIdleState));
            // The second tap reaches the glove only once its 0.25 s double-tap window has passed,
            // so after 0.25 s the glove is still lowering and within three more frames it is
            // raising again.
            Game.Play("seconds 0.65", "press F", "seconds 0.25");
            Assert.Equal(nameof(GloveUnequippingState), State(level));
            Game.Play("frames 3");
            Assert.Equal(nameof(GloveEquippingState), Substate(level));
        }

        [Fact]
        public void LosingTheHeldObjectLowersTheGlove()
        {
            Level level = HoldingTheBox();
            // Destroying the box directly removes the held object without any gesture; the destroy
            // takes effect at the end of the frame, and the two frames give the glove time to
            // notice.
            UnityEngine.Object.Destroy(level.Box);
            Game.Play("frames 2");
            Assert.Equal(nameof(GloveUnequippingState), State(level));
            Assert.Null(level.Glove.heldObject);

            Game.Play("seconds 0.5");
            Assert.Equal(nameof(GloveUnequippedState), State(level));
        }

        [Fact]
        public void TheObjectInViewIsTintedWhileTheGloveIsRaised()
        {
            Level level = FacingTheBox();
            // The box counts as detected as soon as it is in view, with the glove still down, yet
            // it is only tinted once the glove is raised.
            Assert.Equal(level.Box, level.Glove.detectedObject);
            Assert.True(Tint(level.Box).isEmpty);

            Game.Play("hold F", "seconds 0.5");
            // The red channel of the tint is compared to 0.65 to two decimal places.
            Assert.Equal(0.65f, Tint(level.Box).GetColor("_Color").r, 2);

            // Turning 90 degrees back to the north takes the box out of view, which clears both
            // the detection and the tint.
            Game.Play("mouse 900 0", "frames 2");
            Assert.Null(level.Glove.detectedObject);
            Assert.True(Tint(level.Box).isEmpty);
        }

        [Fact]
        public void ADoubleTapAttractsTheObjectInViewIntoTheHand()
        {
            Level level = FacingTheBox();
            Game.Play(DoubleTap);
            Game.Play("frames 6");
            Assert.Equal(nameof(GloveAttractState), Substate(level));

            Game.Play("seconds 1");
            Assert.Equal(nameof(GloveHoldState), Substate(level));
            Assert.Equal(level.Box, level.Glove.heldObject);
            Assert.True(level.Box.GetComponent<Rigidbody>().isKinematic);
            // Caught, the box is kinematic and sits within 0.1 m of the glove's rest point.
            Assert.InRange(Vector3.Distance(level.Box.transform.position, level.Glove.restPos.transform.position), 0f, 0.1f);
        }

        [Fact]
        public void ADoubleTapWithNothingInViewLeavesTheGloveDown()
        {
            Level level = Game.Start();
            Game.Play(DoubleTap);
            Game.Play("frames 5");
            Assert.Equal(nameof(GloveUnequippedState), State(level));
            // With nothing in view, the double tap neither raises the glove nor marks it equipped.
            Assert.False(level.Input.gloveEquipped);
        }

        [Fact]
        public void ADoubleTapWhileHoldingDropsTheObject()
        {
            Level level = HoldingTheBox();
            Game.Play(DoubleTap);
            Game.Play("frames 2");
            Assert.Equal(nameof(GloveReleaseObjectState), Substate(level));
            Assert.Null(level.Glove.heldObject);

            Until(() => Substate(level) == nameof(GloveIdleState));
            // Once released, the box is dynamic again and no longer parented, so it falls under
            // physics.
            Assert.False(level.Box.GetComponent<Rigidbody>().isKinematic);
            Assert.Null(level.Box.transform.parent);

            Game.Play("seconds 1");
            Assert.InRange(level.Box.transform.position.y, 0f, 0.4f);
        }

        [Fact]
        public void ATapWhileHoldingThrowsTheObjectWhereTheViewPointsArmedToHurt()
        {
            Level level = HoldingTheBox();
            Rigidbody box = level.Box.GetComponent<Rigidbody>();
            // The view turns back north toward the brawler; after 0.3 s, past the double-tap
            // window, the press has been read as a single tap, and the throw follows the view with
            // a z speed above 15.
            Game.Play("mouse 900 0", "press F", "seconds 0.3");
            Assert.Equal(nameof(GloveBlastProjectileState), Substate(level));
            Assert.True(box.linearVelocity.z > 15f, box.linearVelocity.ToString());
            Assert.True(level.Box.GetComponent<VelocityImpactDamageSource>().IsArmed);

            Game.Play("seconds 1");
            Assert.True(level.Brawler.Health.CurrentHealth < 100f);
        }

        [Fact]
        public void HoldingTheGloveChargesAndReleasingFiresThePlasmaBlast()
        {
            Level level = Game.Start();
            // A 1.5 s hold covers the 0.3 s hold time plus the second it takes to charge fully;
            // while charging, movement runs at 0.45 of its speed.
            Game.Play("hold F", "seconds 1.5");
            Assert.Equal(nameof(GloveChargeBlastState), Substate(level));
            Assert.Equal(0.45f, level.Movement.ChargeSpeedMultiplier, 2);

            Game.Play("release F", "frames 2");
            Assert.Equal(nameof(GloveBlastState), Substate(level));
            Assert.NotNull(UnityEngine.Object.FindAnyObjectByType<GloveBlastProjectile>());
            Assert.Equal(1f, level.Movement.ChargeSpeedMultiplier);

            // Fully charged, it hurts the brawler 9 m ahead for its maximum damage.
            Game.Play("seconds 0.5");
            // The brawler, 9 m ahead, is hit by the full charge and left at 60, and the projectile
            // is gone by then.
            Assert.Equal(60f, level.Brawler.Health.CurrentHealth);
            Assert.Null(UnityEngine.Object.FindAnyObjectByType<GloveBlastProjectile>());
        }

        [Fact]
        public void ABlastFiredPointBlankIntoAWallBurstsAtTheWall()
        {
            Game.Start();
            Game.WalkTo(new Vector3(0f, 1.1f, 3.75f));
            // The first walk reaches z = 3.75 and the second heads west along that line to x =
            // -12, so the blast is fired from right next to the wall.
            Game.WalkTo(new Vector3(-12f, 1.1f, 3.75f));
            Game.Play("hold F", "seconds 1.5", "release F", "frames 5");

            // The burst is found by its clone name among every Transform in the scene; the
            // assertion requires it to lie between x = -13 and -11, that is, at the wall and not
            // beyond it.
            Transform burst = Array.Find(UnityEngine.Object.FindObjectsByType<Transform>(),
                t => t.name == "fx_impact_plasma(Clone)");
            Assert.InRange(burst.position.x, -13f, -11f);
        }

        [Fact]
        public void TheBlastPushesABodyInItsOuterField()
        {
            // Aimed 30 degrees above the box, the blast passes 2.3 m over it: outside the inner field.
            Level level = FacingTheBox();
            Rigidbody box = level.Box.GetComponent<Rigidbody>();
            Game.Play("mouse 0 300", "hold F", "seconds 1.5", "release F");
            Game.Play("frames 3");
            // The player stands east of the box, so a push away from the blast shows as an x
            // velocity below -1.
            Assert.True(box.linearVelocity.x < -1f, box.linearVelocity.ToString());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AParryAsTheAttractedObjectArrivesBatsItAway(bool justCaught)
        {
            Level level = Game.Start();
            Game.Play("hold W", "seconds 0.5", "release W", "seconds 0.5");
            // Back at the spawn column, a 90 degree turn to the west puts the box in view for the
            // attraction.
            Game.WalkTo(new Vector3(0f, 1.1f, 0f));
            Game.Play("mouse 900 0", "frames 2");
            Assert.Equal(level.Box, level.Glove.detectedObject);

            // The block's perfect parry window opens while the box is still 2.6 m out, or just after it is caught.
            Transform box = level.Box.transform;
            Game.Play(DoubleTap);
            // justCaught picks the parry moment: true waits for the hold substate, false raises
            // the block while the box is still more than 2.6 m from the rest point.
            Until(() => justCaught
                ? Substate(level) == nameof(GloveHoldState)
                : Vector3.Distance(box.position, level.Glove.restPos.transform.position) < 2.6f);
            Game.Play("hold mouse1");
            Until(() => level.Glove.heldObject == null);
            Game.Play("frames 2");

            Assert.Equal(nameof(GloveIdleState), Substate(level));
            // Batted away, the box flies west at more than 15, the glove drops back to idle and
            // the camera's field of view is wider than 65.
            Assert.True(box.GetComponent<Rigidbody>().linearVelocity.x < -15f, box.GetComponent<Rigidbody>().linearVelocity.ToString());
            Assert.True(level.Camera.fieldOfView > 65f);
        }
    }
}
