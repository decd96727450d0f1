using System;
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
    }
}
