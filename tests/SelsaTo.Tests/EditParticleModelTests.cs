/*
 * Drives the particle model form end to end: a new document and window get a distribution, the
 * form is opened over a shown editor, and its first two text boxes are filled before its accept
 * button is clicked. The test then reads the distribution through a fresh wrapper and checks the
 * one model it holds. The active window is swapped during the test and put back afterwards.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The particle model form adds the model it describes to the distribution.
    /// </summary>
    [Collection("WinForms")]
    public class EditParticleModelTests
    {
        [Fact]
        public void OkAddsANewModelWithTheTypedNameAndDiameter()
        {
            // Saved so the finally block can put it back after Window.Create below changes which
            // window is active.
            Window previousWindow = Window.ActiveWindow;
            Document document = Document.Create();
            Window.Create(document);
            ParticleDistributionWrapper distribution = ParticleDistributionWrapper.Create(document.MainPart, "Gravel", ParticleDistributionWrapper.ProbabilityQualtity.QUANTITY_MASS);
            try
            {
                using (ParticleDistributionEditor owner = new ParticleDistributionEditor())
                {
                    owner.Show();
                    // Opens the form with no model passed; Single on the next line then requires
                    // exactly one such form to be open.
                    EditParticleModel.LaunchModelEditingForm(owner, distribution, null, new Point(0, 0));
                    EditParticleModel form = System.Windows.Forms.Application.OpenForms.OfType<EditParticleModel>().Single();
                    // The boxes are used in control order: the first takes the name, the second
                    // the diameter.
                    TextBox[] boxes = WinFormsCollection.AllControls(form).OfType<TextBox>().ToArray();
                    boxes[0].Text = "Pebble";
                    // The diameter is typed in the document's length unit.
                    boxes[1].Text = new DistanceMeasurementUnit(document.Units).Format(0.02);

                    ((Button)form.AcceptButton).PerformClick();

                    // Read through a wrapper fetched again from the distribution's subject; Single
                    // also requires that exactly one model was added.
                    ParticleModelWrapper model = ParticleDistributionWrapper.GetWrapper(distribution.Subject).ParticleModels.Single();
                    Assert.Equal("Pebble", model.Name);
                    // A typed diameter of 0.02 gives a radius of 0.01, compared to nine decimal
                    // places.
                    Assert.Equal(0.01, model.ParticleRadius, 9);
                }
            }
            finally
            {
                // Other tests read the units of the active window.
                Window.ActiveWindow = previousWindow;
            }
        }
    }
}
