/*
 * Runs the two strafe components on the populated ships one game frame at a time. The tests
 * compare Y position, Y velocity and the StrafeLeft flag before and after each frame.
 */
using Xunit;
using Yargis;

namespace MassiveLevelMod.Tests
{
    /// <summary>
    /// The two strafe components as the game's frames run them.
    /// </summary>
    public class StrafeTests : GameTest
    {
        [Fact]
        public void AutoStrafeTurnsPastMaxYAndPushesHarderWhileMovingTheWrongWay()
        {
            Populate();
            // Index 1 is the strafe component, because AddToLevel adds the world component first.
            var strafe = (AutoStrafeComponent)Ship("Hawktail").Components[1];
            var world = World("Hawktail");

            Global.Game.Frame();
            Assert.False(strafe.StrafeLeft);
            Assert.Equal(1, world.Velocity.Y);

            float y, velocity;
            var frames = 0;
            do
            {
                y = world.Location.Y;
                velocity = world.Velocity.Y;
                Global.Game.Frame();
            }
            while (!strafe.StrafeLeft && ++frames < 600);

            // The turn is expected on the frame whose step takes Y from below MaxY 20 to 20 or
            // more.
            Assert.True(y < 20 && world.Location.Y >= 20);
            Assert.Equal(velocity - 1, world.Velocity.Y, 3);

            velocity = world.Velocity.Y;
            Global.Game.Frame();
            // On the next frame velocity falls by 3, not 1, while the ship still moves the wrong
            // way. That is the base 1 plus IntensityOverage 2.
            Assert.Equal(velocity - 3, world.Velocity.Y, 3);
        }

        [Fact]
        public void TimedAutoStrafeTurnsAfterStrafeTimeThenEveryTwiceThat()
        {
            Populate();
            var strafe = (TimedAutoStrafeComponent)Ship("Amukil").Components[1];
            // StrafeTime is set on the session's copy of the component, which is the one the
            // frames run.
            strafe.StrafeTime = 0.51f;

            // The first turn is expected after 31 frames, and then every 62 frames.
            Assert.Equal(31, FramesUntilTurn(strafe));
            Assert.Equal(-30 + 1, World("Amukil").Velocity.Y);
            Assert.Equal(62, FramesUntilTurn(strafe));
            Assert.Equal(62, FramesUntilTurn(strafe));
        }

        /// <summary>
        /// Counts frames until StrafeLeft flips, stopping at 600 if it never does.
        /// </summary>
        private static int FramesUntilTurn(TimedAutoStrafeComponent strafe)
        {
            var left = strafe.StrafeLeft;
            var frames = 0;
            while (strafe.StrafeLeft == left && frames < 600)
            {
                Global.Game.Frame();
                frames++;
            }
            return frames;
        }
    }
}
