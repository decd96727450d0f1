using System;
using System.Globalization;
using System.IO;
using Sytatia.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Sytatia.Tests
{
    /// <summary>
    /// Starts the game the way the example host does (same scenes, same input script commands),
    /// one fresh world a test.
    /// </summary>
    internal static class Game
    {
        /// <summary>Resets the engine, loads the menu and, unless told otherwise, the level.</summary>
        public static Level Start(bool level = true)
        {
            Engine.Reset();
            UnityEngine.Random.InitState(1);
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "sytatia-tests", Guid.NewGuid().ToString("N"));
            Scenes.Register();
            SceneManager.LoadScene(Scenes.MenuIndex);
            if (level)
            {
                SceneManager.LoadScene(Scenes.LevelIndex);
                Engine.Step();
            }
            return Scenes.Level;
        }

        /// <summary>Plays input script lines, as the host reads them from a file.</summary>
        public static void Play(params string[] lines)
        {
            Assert.True(Program.Run(lines));
        }

        /// <summary>Turns the view toward a point with the mouse (0.1 degree a unit).</summary>
        public static void Face(Vector3 point)
        {
            Transform player = Scenes.Level.Player.transform;
            Vector3 to = point - player.position;
            float turn = (Mathf.Atan2(to.x, to.z) - Mathf.Atan2(player.forward.x, player.forward.z)) * Mathf.Rad2Deg;
            turn = ((turn % 360f) + 540f) % 360f - 180f;
            Play("mouse " + (turn * 10f).ToString("F1", CultureInfo.InvariantCulture) + " 0");
        }

        /// <summary>
        /// Faces a point, then holds W until the player is within reach of it or passes it
        /// (horizontally), as a person would walk there, and lets the body coast to a stop (or the
        /// scene change, through a teleporter).
        /// </summary>
        public static void WalkTo(Vector3 point, float within = 0.3f)
        {
            Transform player = Scenes.Level.Player.transform;
            Face(point);
            Play("hold W");
            float left = float.MaxValue;
            for (int frame = 0; frame < 600 && player != null; frame++)
            {
                Vector3 to = point - player.position;
                float distance = new Vector2(to.x, to.z).magnitude;
                if (distance <= within || distance > left + 0.01f)
                    break;
                left = distance;
                Engine.Step();
            }
            Play("release W");

            Rigidbody body = Scenes.Level.Body;
            for (int frame = 0; frame < 120 && body != null && new Vector2(body.linearVelocity.x, body.linearVelocity.z).magnitude > 0.05f; frame++)
                Engine.Step();
        }
    }
}
