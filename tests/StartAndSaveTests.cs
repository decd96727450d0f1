/*
 * Drives the menu, save and scene flow end to end. Each test boots through Game.Start, optionally
 * with the menu alone, then feeds input commands through Game.Play and checks the active build
 * index, Time.timeScale, AudioListener.pause and the saved or restored objects. The resume test
 * writes a command script, calls Engine.Reset and re-enters through Program.Main, so only what
 * SaveSystem wrote can carry state into that second run. SaveAtTheSavePoint is the one shared
 * step; both save tests use it after changing the player's health.
 */
using System.IO;
using Sytatia.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Sytatia.Tests
{
    public class StartAndSaveTests
    {
        [Fact]
        public void NewGameLoadsTheLevelWithTimeRunningAndSoundOn()
        {
            // Time is frozen and audio paused before the click, so the asserts show that New Game
            // itself restores timeScale 1 and unpauses sound.
            Game.Start(level: false);
            Time.timeScale = 0f;
            AudioListener.pause = true;

            Game.Play("click NewGame", "frames 2");

            Assert.Equal(Scenes.LevelIndex, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(AudioListener.pause);
            Assert.NotNull(Object.FindAnyObjectByType<PlayerStateMachine>());
        }

        // A save made in one start comes back in the next one that the host starts.
        [Fact]
        public void ResumeRestoresTheSavedSceneAndPlayer()
        {
            Level level = Game.Start();
            Game.WalkTo(level.GunPickup.transform.position);
            Game.WalkTo(level.BladesPickup.transform.position);
            // From the full 100 this leaves 70, the value checked after the resume.
            level.Health.TakeDamage(30f);
            SaveAtTheSavePoint();
            Vector3 saved = level.Player.transform.position;

            // The game ends; the host starts it again on a script that resumes.
            string script = Path.Combine(Application.persistentDataPath, "resume.txt");
            // The script uses the same one-command-per-line syntax that Game.Play takes as
            // separate arguments.
            File.WriteAllText(script, "click Resume\nframes 5");
            Engine.Reset();
            Assert.Equal(0, Program.Main(new[] { script }));

            // Fetched again because the earlier Level refers to objects from before the reset.
            level = Scenes.Level;
            Assert.Equal(Scenes.LevelIndex, SceneManager.GetActiveScene().buildIndex);
            Assert.True(Vector3.Distance(saved, level.Player.transform.position) < 0.1f);
            Assert.Equal(70f, level.Health.CurrentHealth());
            // The two pickups that were walked over must stay gone, while the untouched health and
            // ammo pickups each come back once.
            Assert.Empty(Object.FindObjectsByType<GunPickup>());
            Assert.Empty(Object.FindObjectsByType<DualBladePickup>());
            Assert.Single(Object.FindObjectsByType<HealthPickup>());
            Assert.Single(Object.FindObjectsByType<AmmoPickup>());
            Assert.True(level.Blades.IsDualBladeEquipped);
            Assert.Equal("crosshair_blades", level.Crosshair.sprite.name);
            GunScriptableObject pistol = Scenes.Assets.Pistol;
            Assert.Equal(new[] { pistol }, level.Guns.CurrentGuns);
            Assert.Equal(24, pistol.AmmoConfig.currentAmmo);
        }

        [Fact]
        public void ResumeWithNoSaveOnlyWarns()
        {
            Game.Start(level: false);
            Time.timeScale = 0f;
            // Console output is redirected to catch the warning; the finally block restores it so
            // a failing Play cannot leave later tests writing into this StringWriter.
            TextWriter console = System.Console.Out;
            var output = new StringWriter();
            System.Console.SetOut(output);
            try
            {
                Game.Play("click Resume", "frames 5");
            }
            finally
            {
                System.Console.SetOut(console);
            }

            Assert.Contains("[Warning] No save file found.", output.ToString());
            Assert.Equal(Scenes.MenuIndex, SceneManager.GetActiveScene().buildIndex);
            // A timeScale still at 0 shows that Resume without a save leaves the menu as it was.
            Assert.Equal(0f, Time.timeScale);
        }

        [Fact]
        public void QuitEndsTheRun()
        {
            Game.Start(level: false);

            Game.Play("click Quit", "frames 30");

            Assert.True(Engine.QuitRequested);
            Assert.Equal(0f, Time.time);
        }

        [Fact]
        public void TheSavePointSavesSceneBodyAndHealth()
        {
            Level level = Game.Start();
            level.Health.TakeDamage(40f);

            SaveAtTheSavePoint();

            GameSaveData data = SaveSystem.Load();
            Assert.NotNull(data);
            Assert.Equal("2", data.scene.ID);
            Assert.True(Vector3.Distance(level.Body.position, data.player.playerPos) < 0.01f);
            // 100 minus the 40 damage taken above.
            Assert.Equal(60f, data.playerHealth.health);
            Assert.Contains(data.objects.consumableList, item => item.guid == "pickup-health");
        }

        [Fact]
        public void TheTeleporterLoadsItsScene()
        {
            Level level = Game.Start();
            // A second collider on the player that enters with the first, as a body of several parts has: one load.
            var hitbox = new GameObject("Hitbox").AddComponent<SphereCollider>();
            hitbox.radius = 0.4f;
            hitbox.transform.SetParent(level.Player.transform, false);
            int loads = 0;
            // The menu index is re-registered with a loader that counts its calls and still builds
            // the menu.
            SceneManager.RegisterScene(Scenes.MenuIndex, "MainMenu", () => { loads++; Scenes.BuildMenu(); });

            Game.WalkTo(level.Teleporter.transform.position);

            Assert.Equal(1, loads);
            Assert.Equal(Scenes.MenuIndex, SceneManager.GetActiveScene().buildIndex);
            Assert.NotNull(MainMenu.Instance);
        }

        // Walks to just south of the spawn, faces the save point (within reach) and presses the interact key.
        static void SaveAtTheSavePoint()
        {
            Game.WalkTo(new Vector3(0f, 0f, -0.2f), 0.1f);
            Game.Face(new Vector3(0f, 0f, -3f));
            Game.Play("press E");
            Assert.True(SaveSystem.SaveExists());
        }
    }
}
