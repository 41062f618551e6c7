using SelsaTo.Extensibility;
using SelsaTo.Extensibility.SimulationOptions;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The GPU device box lists the machine's video adapters; without adapter or CUDA information
    /// it still offers device 0, so the stored device index always has an entry to show.
    /// </summary>
    [Collection("WinForms")]
    public class GpuDeviceCapsuleTests
    {
        [Fact]
        public void DeviceBoxOffersDeviceZeroWithoutAdapterInformation()
        {
            var capsule = new GpuDeviceCapsule();
            capsule.Initialize();

            var state = (ComboBoxState)capsule.Command.ControlState;
            Assert.Equal(new[] { string.Format(Properties.Resources.GpuDeviceFallbackFormat, 0) }, state.Items);
            Assert.Equal(0, state.SelectedIndex);
            Assert.Equal(string.Format(Properties.Resources.GpuDeviceFallbackFormat, 3), SimulationModeManager.GetGpuDeviceText(3));
        }
    }
}
