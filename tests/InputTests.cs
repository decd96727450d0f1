using System.Collections.Generic;
using Sytatia.Example;
using Xunit;

namespace Sytatia.Tests
{
    public class InputTests
    {
        // One glove button gives taps, double taps and a charged blast; each gesture is
        // counted on the frames the glove would read it.
        [Theory]
        [InlineData("press F|frames 5|press F", 0, 1, 0)]
        [InlineData("press F|frames 5|hold F|frames 60|release F", 0, 1, 0)]
        [InlineData("press F|frames 18|press F", 2, 0, 0)]
        public void GloveButtonGestures(string script, int taps, int doubleTaps, int blasts)
        {
            InputManager input = Start();

            List<int> tapFrames = new List<int>(), doubleTapFrames = new List<int>(), blastFrames = new List<int>();
            int frame = 0;
            foreach (string line in (script + "|frames 30").Split('|'))
            {
                string[] words = line.Split(' ');
                int count = words[0] == "frames" ? int.Parse(words[1]) : words[0] == "press" ? 1 : 0;
                if (count == 0)
                    Game.Play(line);
                for (int i = 0; i < count; i++)
                {
                    Game.Play(words[0] == "press" ? line : "frames 1");
                    frame++;
                    if (input.gloveTap) tapFrames.Add(frame);
                    if (input.gloveDoubleTap) doubleTapFrames.Add(frame);
                    if (input.gloveBlastFired) blastFrames.Add(frame);
                }
            }

            Assert.Equal(taps, tapFrames.Count);
            Assert.Equal(doubleTaps, doubleTapFrames.Count);
            Assert.Equal(blasts, blastFrames.Count);
        }

        // A tap is held back until the double-tap window (0.25 s) has passed.
        [Fact]
        public void TapWaitsForTheDoubleTapWindow()
        {
            InputManager input = Start();
            Game.Play("press F", "seconds 0.2");
            Assert.False(input.gloveTap);

            int frames = 0;
            while (!input.gloveTap && frames < 60)
            {
                Game.Play("frames 1");
                frames++;
            }

            Assert.InRange(frames, 1, 5);
        }

        // Holding past the hold time (0.3 s) charges to full over a second; the release
        // fires the blast with the charge it had.
        [Fact]
        public void HoldChargesAndReleaseFiresWithTheCharge()
        {
            InputManager input = Start();

            Game.Play("hold F", "seconds 0.25");
            Assert.False(input.gloveCharging);

            Game.Play("seconds 0.55");
            Assert.True(input.gloveCharging);
            Assert.Equal(0.5f, input.gloveChargeNormalized, 1);

            Game.Play("release F", "frames 1");
            Assert.False(input.gloveCharging);
            Assert.True(input.gloveBlastFired);
            Assert.Equal(0.5f, input.gloveBlastCharge, 1);

            Game.Play("hold F", "seconds 2");
            Assert.Equal(1f, input.gloveChargeNormalized);
        }

        // Of aim, attack and sprint, the held one that went down last has priority.
        [Fact]
        public void LastHeldInputHasPriority()
        {
            Start();
            Game.Play("hold LeftShift", "frames 2", "hold mouse1", "frames 2", "hold mouse0", "frames 2");
            InputPrioritySorter sorter = InputPrioritySorter.Instance;
            Assert.True(sorter.AttackIsPriority());

            Game.Play("release mouse0", "frames 2");
            Assert.True(sorter.AimIsPriority());
            Assert.False(sorter.SprintIsPriority());
        }

        // The level, with the glove off: it would use up (clear) the one-frame gestures each frame
        // before the test could see them.
        static InputManager Start()
        {
            Level level = Game.Start();
            level.Glove.enabled = false;
            return level.Input;
        }
    }
}
