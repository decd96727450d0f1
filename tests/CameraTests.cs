using Sytatia.Example;
using UnityEngine;
using Xunit;

namespace Sytatia.Tests
{
    public class CameraTests
    {
        // Mouse motion turns the player left and right and tilts the camera, clamped.
        [Fact]
        public void MouseTurnsAndTiltsTheView()
        {
            Level level = Game.Start();

            Game.Play("mouse -900 0", "mouse 0 300");
            Assert.Equal(-90f, Yaw(level.Player.transform), 1);
            Assert.Equal(-90f, Yaw(level.Camera.transform), 1);
            Assert.Equal(30f, Pitch(level.Camera.transform), 1);

            Game.Play("mouse 0 2000", "mouse 0 -500");
            Assert.Equal(35f, Pitch(level.Camera.transform), 1);
        }

        // While a slash is readied (attack held), the same motion turns the view a quarter as far.
        [Fact]
        public void AReadiedSlashSlowsTheView()
        {
            Level level = Game.Start();
            TakeTheBlades(level);

            Game.Play("hold mouse0", "frames 2", "mouse 40 0 80");
            Assert.IsType<DualBladeReadyState>(level.Blades.CurrentState);
            Assert.Equal(1f, Yaw(level.Player.transform), 2);

            Game.Play("release mouse0", "seconds 1.5");
            Assert.IsType<DualBladeIdleState>(level.Blades.CurrentState);
            Game.Play("mouse 40 0 80");
            Assert.Equal(5f, Yaw(level.Player.transform), 2);
        }

        // The dash widens the field of view, which eases back afterwards.
        [Fact]
        public void DashWidensTheFieldOfView()
        {
            Level level = Game.Start();
            TakeTheBlades(level);

            Game.Play("mouse 1800 0", "press Space", "frames 5");
            Assert.True(level.Camera.fieldOfView > 62f);

            Game.Play("seconds 0.5");
            Assert.Equal(60f, level.Camera.fieldOfView);
        }

        // The save point 3 m behind the spawn is within reach once the player steps back and turns.
        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 10)]
        public void InteractKeyFiresWhatIsLookedAt(bool continuous, int expected)
        {
            Level level = Game.Start();
            int fired = 0;
            level.SavePoint.continuous = continuous;
            level.SavePoint.onInteract.AddListener(() => fired++);
            FaceTheSavePoint();
            Assert.Equal("crosshair_interact", level.Crosshair.sprite.name);

            Game.Play("hold E", "frames 10", "release E", "frames 2");

            Assert.Equal(expected, fired);
        }

        // While the aim button holds the camera in its Aim state, nothing is used nor shown.
        [Fact]
        public void NoInteractionWhileAiming()
        {
            Level level = Game.Start();
            int fired = 0;
            level.SavePoint.onInteract.AddListener(() => fired++);
            FaceTheSavePoint();

            Game.Play("hold mouse1", "frames 2", "press E", "frames 2");
            Assert.Same(level.Cam.states.Aim(), level.Cam.currentState);
            Assert.Equal(0, fired);
            Assert.Equal("crosshair_dot", level.Crosshair.sprite.name);

            Game.Play("release mouse1", "frames 2", "press E", "frames 2");
            Assert.Same(level.Cam.states.Idle(), level.Cam.currentState);
            Assert.Equal(1, fired);
        }

        // The blades put up their crosshair, which comes back after looking away from an interactable.
        [Fact]
        public void BladesSetTheirCrosshair()
        {
            Level level = Game.Start();
            TakeTheBlades(level);
            Assert.Equal("crosshair_blades", level.Crosshair.sprite.name);

            FaceTheSavePoint();
            Assert.Equal("crosshair_interact", level.Crosshair.sprite.name);

            Game.Play("mouse 900 0");
            Assert.Equal("crosshair_blades", level.Crosshair.sprite.name);
        }

        static void FaceTheSavePoint()
        {
            Game.WalkTo(new Vector3(0f, 0f, -0.2f), 0.1f);
            Game.Face(new Vector3(0f, 0f, -3f));
        }

        static void TakeTheBlades(Level level)
        {
            Game.WalkTo(level.BladesPickup.transform.position);
            Game.Play("seconds 0.6");
        }

        static float Yaw(Transform view) => Mathf.Atan2(view.forward.x, view.forward.z) * Mathf.Rad2Deg;

        static float Pitch(Transform view) => (float)System.Math.Asin(view.forward.y) * Mathf.Rad2Deg;
    }
}
