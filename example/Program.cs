/*
 * Drives the game from a text script. Main seeds the random generator, registers the scenes, loads
 * the menu, and hands the file's lines to Run. Run echoes each line, splits it into words and
 * passes them to Execute, which turns them into button and mouse changes, frame steps through
 * Engine.Step, menu calls, or a Status report. Input set by one line stays as it is for later
 * lines, so a held key stays down until a release line. Every frame-stepping loop checks
 * Engine.QuitRequested.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;

namespace Sytatia.Example
{
    /// <summary>
    /// The host: starts the game in the menu scene and plays an input script, one command a line:
    ///   hold KEY | release KEY | press KEY   (KEY: a Key name such as w, space, leftshift, or mouse0/1/2)
    ///   mouse DX DY [FRAMES]                 (mouse motion, spread over FRAMES frames, default 1)
    ///   frames N | seconds S                 (run the game)
    ///   click NewGame|Resume|Quit            (the MainMenu method its button calls)
    ///   status                               (what a person would see)
    ///   # comment
    /// The run ends at the script's end or when the game calls Application.Quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The invariant culture makes float and int parsing read a point as the decimal mark.
            // It also makes Status print numbers the same way on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Exit codes are 2 for bad arguments and 1 when a script line cannot be read.
            // Otherwise the code is 0, including when the game quits early.
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- example/<script>.txt");
                return 2;
            }

            // A fixed seed gives the same random draws on every run of the same script. Register
            // must come before LoadScene, since it builds the assets and gives the scene manager
            // the builder for each index.
            UnityEngine.Random.InitState(1);
            Scenes.Register();
            SceneManager.LoadScene(Scenes.MenuIndex);
            return Run(File.ReadAllLines(args[0])) ? 0 : 1;
        }

        /// <summary>Plays script lines on the running game; false on a line it cannot read.</summary>
        public static bool Run(IEnumerable<string> lines)
        {
            foreach (string raw in lines)
            {
                // Blank lines are skipped without an echo. Comment lines are echoed and then
                // skipped.
                string line = raw.Trim();
                if (line.Length == 0)
                    continue;

                Console.WriteLine("> " + line);
                if (line.StartsWith("#"))
                    continue;

                // A null separator array splits on any whitespace, and RemoveEmptyEntries drops
                // the gaps, so 'mouse  10   0' gives three words.
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (!Execute(words))
                {
                    Console.WriteLine($"[host] cannot read '{line}'");
                    return false;
                }

                // Checked after each line, so a quit during a long frames or seconds command ends
                // the script as soon as that command returns.
                if (Engine.QuitRequested)
                {
                    Console.WriteLine("[host] the game quit");
                    return true;
                }
            }

            Console.WriteLine("[host] end of script");
            return true;
        }

        static bool Execute(string[] words)
        {
            // words is never empty here, because Run drops blank lines. A missing argument becomes
            // an empty string, which Control maps to null, so the line fails.
            string argument = words.Length > 1 ? words[1] : "";
            switch (words[0].ToLowerInvariant())
            {
                case "hold":
                case "release":
                    // hold and release share one path: the lowered command word decides pressed or
                    // not. A name that Control cannot map makes the line fail.
                    ButtonControl control = Control(argument);
                    control?.SetPressed(words[0].ToLowerInvariant() == "hold");
                    return control != null;

                case "press":
                    ButtonControl pressed = Control(argument);
                    if (pressed == null)
                        return false;
                    pressed.SetPressed(true);
                    Frames(1);
                    pressed.SetPressed(false);
                    return true;

                case "mouse":
                    if (words.Length < 3 || !float.TryParse(words[1], out float dx) || !float.TryParse(words[2], out float dy))
                        return false;
                    // The frame count falls back to 1 when it is missing or unreadable, and it is
                    // clamped to at least 1. Example: 'mouse -900 0 3' sets a delta of -300 on
                    // each of three frames.
                    int count = words.Length > 3 && int.TryParse(words[3], out int n) ? Math.Max(1, n) : 1;
                    // A quit stops the spread early, so the rest of the motion is never applied.
                    for (int i = 0; i < count && !Engine.QuitRequested; i++)
                    {
                        Mouse.current.SetDelta(new Vector2(dx / count, dy / count));
                        Engine.Step();
                    }
                    return true;

                case "frames":
                    if (!int.TryParse(argument, out int frames))
                        return false;
                    Frames(frames);
                    return true;

                case "seconds":
                    if (!float.TryParse(argument, out float seconds))
                        return false;
                    // Rounds up to whole frames; subtracting 0.001 stops an exact multiple from
                    // gaining an extra frame. Example: if FrameTime were 0.02, 'seconds 1' gives
                    // 50 minus 0.001, which rounds up to 50 even when float error leaves 1 / 0.02
                    // a hair above 50. Zero or negative seconds step no frames.
                    Frames(Mathf.CeilToInt(seconds / Engine.FrameTime - 0.001f));
                    return true;

                case "click":
                    return Click(argument);

                case "status":
                    Console.Write(Status());
                    return true;

                default:
                    return false;
            }
        }

        static void Frames(int count)
        {
            // A count of zero or less steps nothing.
            for (int i = 0; i < count && !Engine.QuitRequested; i++)
                Engine.Step();
        }

        static ButtonControl Control(string name)
        {
            // Mouse buttons are matched first, since they are not Key names.
            switch (name.ToLowerInvariant())
            {
                case "mouse0": return Mouse.current.leftButton;
                case "mouse1": return Mouse.current.rightButton;
                case "mouse2": return Mouse.current.middleButton;
            }

            // Matching ignores case. IsDefined rejects numeric strings such as '500', which
            // Enum.TryParse would otherwise accept as a Key value.
            return Enum.TryParse(name, true, out Key key) && Enum.IsDefined(typeof(Key), key)
                ? Keyboard.current[key]
                : null;
        }

        // What the menu's buttons call.
        static bool Click(string button)
        {
            // A missing menu is reported but still counts as a readable line, so the script goes
            // on. An unknown button name fails the line.
            MainMenu menu = MainMenu.Instance;
            if (menu == null)
            {
                Console.WriteLine("[host] no main menu in this scene");
                return true;
            }

            switch (button.ToLowerInvariant())
            {
                case "newgame": menu.NewGame(); break;
                case "resume": menu.Resume(); break;
                case "quit": menu.Quit(); break;
                default: return false;
            }

            return true;
        }

        /// <summary>One block of what a person playing would see and feel.</summary>
        public static string Status()
        {
            var text = new StringBuilder();
            // The header line always prints; the rest needs a built level that has a player.
            text.AppendLine($"[status] t={Time.time:F2}s scene={SceneManager.GetActiveScene().name}");

            Level level = Scenes.Level;
            // Scenes.Level keeps the last level built, so this branch is taken only when none has
            // been built or its player is gone.
            if (level == null || level.Player == null)
            {
                text.AppendLine(MainMenu.Instance != null ? "  main menu: New Game | Resume | Quit" : "  (no player)");
                return text.ToString();
            }

            Vector3 position = level.Player.transform.position;
            Vector3 velocity = level.Body.linearVelocity;
            // Speed counts only horizontal motion, so falling off the ledge does not raise it.
            float speed = new Vector2(velocity.x, velocity.z).magnitude;
            PlayerBaseState root = level.Movement.CurrentState;
            // Each state is shown as its root state, then that state's current substate, with '-'
            // for either one that is null.
            text.AppendLine($"  player  pos ({position.x:F2}, {position.y:F2}, {position.z:F2})  speed {speed:F1} m/s" +
                $"  state {Name(root)}/{Name(root?.CurrentSubstate())}  scale y {level.Player.transform.localScale.y:F2}");
            text.AppendLine($"  health  {level.Health.CurrentHealth():F0}/{level.Health.maxHealth:F0}" +
                $"  dash charges {level.Blades.CurrentDashCharges}/{level.Blades.MaximumValue:F0}");

            DualBladeStateMachine blades = level.Blades;
            text.AppendLine($"  blades  {(blades.ActiveDualBladeScriptable != null ? blades.ActiveDualBladeScriptable.name : "none")}" +
                $"  state {Name(blades.CurrentState)}  equipped {blades.IsDualBladeEquipped}");

            GloveStateMachine glove = level.Glove;
            text.AppendLine($"  glove   state {Name(glove.CurrentState)}/{Name(glove.CurrentState?.CurrentSubstate())}" +
                $"  held {NameOf(glove.heldObject)}  in view {NameOf(glove.detectedObject)}");

            Transform view = level.Camera.transform;
            Vector3 forward = view.forward;
            // Yaw is 0 facing north (+z) and 90 facing east (+x). Pitch is the angle up from the
            // horizontal, taken from forward.y after clamping it into Asin's domain. Adding 0f
            // turns a negative zero into positive zero, so a level view prints 0 rather than -0.
            float yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            float pitch = (float)Math.Asin(Mathf.Clamp(forward.y, -1f, 1f)) * Mathf.Rad2Deg + 0f;
            text.AppendLine($"  camera  state {Name(level.Cam.currentState)}  fov {level.Camera.fieldOfView:F1}" +
                $"  yaw {yaw:F0}  pitch {pitch:F0}");

            // One line per enemy, showing the life, movement and action state paths and its
            // health.
            foreach (EnemyStateMachine enemy in UnityEngine.Object.FindObjectsByType<EnemyStateMachine>())
            {
                text.AppendLine($"  enemy   {enemy.name}  {Path(enemy.CurrentLifeState)} | {Path(enemy.CurrentMovementState)}" +
                    $" | {Path(enemy.CurrentActionState)}  health {enemy.Health.CurrentHealth:F0}/{enemy.Health.MaxHealth:F0}");
            }

            // The chip value is the back bar's fill, printed beside the front bar's.
            text.AppendLine($"  hud     health bar {level.HealthFront.fillAmount:F2} (chip {level.HealthBack.fillAmount:F2})" +
                $"  ammo \"{level.AmmoText.text}\"  dash {Cells(level.DashCells)}  block {Cells(level.BlockCells)}" +
                $"  crosshair {NameOf(level.Crosshair.sprite)}");

            GunScriptableObject gun = level.Guns.ActiveGunScriptable;
            text.AppendLine($"  weapon  mode {level.Arsenal.currentMode}  gun {NameOf(gun)}" +
                $"  ammo {level.Ammo.ClipAmmo}/{level.Ammo.ReserveAmmo}" +
                $"  owned [{string.Join(", ", level.Guns.CurrentGuns.Select(NameOf))}]");
            return text.ToString();
        }

        static string Cells(UnityEngine.UI.Image[] cells)
        {
            // Returns 'hidden' when the row is empty or its first cell is inactive. Otherwise it
            // gives one character per cell: '#' when the green channel is above 0.5 and '.'
            // otherwise, so two bright cells and one dim cell give '##.'.
            if (cells.Length == 0 || !cells[0].gameObject.activeInHierarchy)
                return "hidden";
            return new string(cells.Select(cell => cell.color.g > 0.5f ? '#' : '.').ToArray());
        }

        static string Path(EnemyBaseState state)
        {
            if (state == null)
                return "-";
            string path = state.DebugName;
            // Follows CurrentSubstate until it returns null, joining each level's DebugName with
            // '/'.
            for (EnemyBaseState sub = state.CurrentSubstate(); sub != null; sub = sub.CurrentSubstate())
                path += "/" + sub.DebugName;
            return path;
        }

        // A state's class name without its machine's prefix and "State": PlayerWalkState -> Walk.
        static string Name(object state)
        {
            if (state == null)
                return "-";
            string name = state.GetType().Name;
            // Only the first matching prefix is removed, and only when characters remain after it;
            // a trailing 'State' is then dropped. Example: DualBladeIdleState becomes IdleState,
            // then Idle. A class named just Player keeps its name.
            foreach (string prefix in new[] { "DualBlade", "Player", "Glove", "Cam" })
            {
                if (name.StartsWith(prefix) && name.Length > prefix.Length)
                {
                    name = name.Substring(prefix.Length);
                    break;
                }
            }
            return name.EndsWith("State") ? name.Substring(0, name.Length - 5) : name;
        }

        /// <summary>
        /// Returns '-' for a missing object, so the status line always has a value for each slot.
        /// </summary>
        static string NameOf(UnityEngine.Object asset) => asset != null ? asset.name : "-";
    }
}
