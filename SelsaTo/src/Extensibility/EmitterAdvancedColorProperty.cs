using System.Linq;
using System.Windows.Forms;

using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.Wrappers.V1;

using Application = SpaceClaim.Api.V251.Application;
using Color = System.Drawing.Color;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Colour of the particles an emitter creates, shown as its RGBA values and edited in a colour
    /// dialog.
    /// </summary>
    public class EmitterAdvancedColorProperty : PropertyUtils.DynamicsAdvancedProperyDisplay<EmitterWrapper>
    {
        public EmitterAdvancedColorProperty(string category, string name)
            : base(() => category, () => name)
        {
        }

        protected override string GetDynamicsValue(EmitterWrapper wrapper)
        {
            return SensorWrapper.RGBColorToFormattedString(wrapper.CreatedParticlesColor);
        }

        /// <summary>
        /// The value is set through the dialog only.
        /// </summary>
        protected override bool SetDynamicsValue(EmitterWrapper wrapper, string value)
        {
            return true;
        }

        /// <summary>
        /// Opens the colour dialog for the selected emitters; the chosen colour goes to all of
        /// them, each keeping its alpha. Returns an empty control, as the dialog does the editing.
        /// </summary>
        public override Control GetEditorControl(IPropertyEditorContext context)
        {
            var emitters = StructureUtils.LoadDynamicsObjectsSelection(Window.ActiveWindow).Emitters.ToList();
            if (emitters.Count > 0)
            {
                AddIn.ExecuteWindowsFormsCode(() =>
                {
                    double[] color = emitters[0].CreatedParticlesColor;
                    using (ColorDialog colorDialog = new ColorDialog())
                    {
                        colorDialog.Color = Color.FromArgb((int)color[0], (int)color[1], (int)color[2]);
                        if (colorDialog.ShowDialog(Application.MainWindow) == DialogResult.OK)
                        {
                            Color chosen = colorDialog.Color;
                            SpaceClaimUtils.ExecuteTask(Properties.Resources.ModifyColorCommandName, new Task(() =>
                            {
                                foreach (EmitterWrapper emitter in emitters)
                                {
                                    emitter.CreatedParticlesColor = new double[] { chosen.R, chosen.G, chosen.B, emitter.CreatedParticlesColor[3] };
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
