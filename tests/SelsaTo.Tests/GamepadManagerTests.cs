using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// Gamepad buttons (numbered from 1 by the user) drive the joint motors bound to them while
    /// the simulation runs.
    /// </summary>
    public class GamepadManagerTests
    {
        [Fact]
        public void AMotorRunsWhileItsButtonIsHeld()
        {
            var manager = new GamepadManager();
            var motor = new agx.TargetSpeedController();
            var state = new agxIO.JoystickState();
            manager.AddGamepadButtonForTargetSpeedController(motor, 1);

            manager.buttonChanged(state, 1, true);
            Assert.False(motor.getEnable());
            manager.buttonChanged(state, 0, true);
            Assert.True(motor.getEnable());
            manager.buttonChanged(state, 0, false);
            Assert.False(motor.getEnable());
        }
    }
}
