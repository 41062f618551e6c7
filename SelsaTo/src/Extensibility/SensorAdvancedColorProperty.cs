using System.Linq;
using System.Windows.Forms;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using Application = SpaceClaim.Api.V251.Application;
using Color = System.Drawing.Color;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Colour a sensor gives the particles it colours, shown as its RGBA values while the sensor
    /// colours particles, and edited in a colour dialog.
    /// </summary>
    public class SensorAdvancedColorProperty : PropertyUtils.DynamicsAdvancedProperyDisplay<SensorWrapper>
    {
        public SensorAdvancedColorProperty()
            : base(() => Properties.Resources.SensorColorPropertiesText, () => "Color")
        {
        }

        protected override string GetDynamicsValue(SensorWrapper wrapper)
        {
            if (!wrapper.IsColoringParticles)
            {
                return null;
            }
            return SensorWrapper.RGBColorToFormattedString(wrapper.ParticleColor);
        }

        /// <summary>
        /// The value is set through the dialog only.
        /// </summary>
        protected override bool SetDynamicsValue(SensorWrapper wrapper, string value)
        {
            return true;
        }

        /// <summary>
        /// Opens the colour dialog for the selected sensors; the chosen colour goes to all of them,
        /// each keeping its alpha. Returns an empty control, as the dialog does the editing.
        /// </summary>
        public override Control GetEditorControl(IPropertyEditorContext context)
        {
            var sensors = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow).Sensors.Where(sensor => sensor.IsColoringParticles).ToList();
            if (sensors.Count > 0)
            {
                AddIn.ExecuteWindowsFormsCode(() =>
                {
                    double[] color = sensors[0].ParticleColor;
                    using (ColorDialog colorDialog = new ColorDialog())
                    {
                        colorDialog.Color = Color.FromArgb((int)color[0], (int)color[1], (int)color[2]);
                        if (colorDialog.ShowDialog(Application.MainWindow) == DialogResult.OK)
                        {
                            Color chosen = colorDialog.Color;
                            SpaceClaimUtils.ExecuteTask(Properties.Resources.ModifyColorCommandName, new Task(() =>
                            {
                                foreach (SensorWrapper sensor in sensors)
                                {
                                    sensor.ParticleColor = new double[] { chosen.R, chosen.G, chosen.B, sensor.ParticleColor[3] };
                                }
                            }));
                        }
                    }
                });
            }

            return new DummyControl();
        }
    }
}
