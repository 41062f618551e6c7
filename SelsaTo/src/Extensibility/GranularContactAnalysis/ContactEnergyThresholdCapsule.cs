/*
 * Two command capsules edit contact-analysis settings on the first particle system of the active
 * simulation document. One is a text box for the contact energy threshold and the other a check
 * box for the granular contact analyzer. Both enable themselves in OnUpdate only for an active,
 * unlocked simulation with granular mode activated, and they read their values from
 * ParticleSystems[0] on every update. The text box parses input in the document's energy unit and
 * stores positive values inside a named task. It then rewrites its text from the stored value, so
 * the box shows what was kept rather than what was typed.
 */
using SelsaTo.Utils;
using SelsaTo.Utils.Physics;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;

namespace SelsaTo.Extensibility.GranularContactAnalysis
{
    public class ContactEnergyThresholdCapsule : CommandCapsule
    {
        /// <summary>
        /// new hides a CommandName inherited from the base class; this string is the id the command
        /// is registered under.
        /// </summary>
        public new const string CommandName = "SelsaTo.GranularContactAnalysis.TextBoxes.ContactEnergyThreshold";
        public ContactEnergyThresholdCapsule()
          : base(CommandName, "ContactEnergyThreshold", null,
            Properties.Resources.ContactAnalyzerImpactEnergyThresholdHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            // Subscribed once at initialization; edits are handled in Command_TextChanged, not in
            // OnExecute.
            command.TextChanged += Command_TextChanged;
        }

        protected override void OnUpdate(Command command)
        {
            var doc = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = (doc != null && ! doc.Document.IsLocked ) && SimulationController.IsCurrentGranularActivated();
            if (command.IsEnabled)
            {
                // Reached only when IsEnabled is true, which requires doc to be non-null; the
                // first particle system is the one this box shows and edits.
                var wrapper = doc.Document.LoadDynamicsObjects().ParticleSystems[0];
                SetText(command, doc.Document, wrapper);
            }
        }

        void Command_TextChanged(object sender, CommandTextChangedEventArgs e)
        {
            if (Window.ActiveWindow == null) return;
            var doc = Window.ActiveWindow.Document;
            if (doc == null) return;
            if (SimulationController.ActiveSimulationOrNull == null) return;
            // Returns before indexing when the document has no particle systems, so an edit then
            // changes nothing.
            if (doc.LoadDynamicsObjects().ParticleSystems.Count == 0) return;
            var ps = doc.LoadDynamicsObjects().ParticleSystems[0];
            if (ps == null) return;

            double parsedValue;
            var energyUnit = new EnergyMeasurementUnit(doc.Units);
            bool parsedSuccessfully = energyUnit.TryParse(Command.Text, out parsedValue);

            // Zero, negative and unparseable text are not stored: "-5" or "abc" leaves the
            // threshold unchanged, and SetText below puts the old formatted value back into the
            // box.
            if (parsedValue > 0.0 && parsedSuccessfully )
            {
                // The write goes through SpaceClaimUtils.ExecuteTask under a named task instead of
                // being set directly on the wrapper.
                SpaceClaimUtils.ExecuteTask("Change Contact Energy Threshold", new Task(() => { ps.ContactEnergyThreshold = parsedValue; }));
            }
            // Update the text.
            SetText(Command, doc, ps);
        }
        /// <summary>
        /// Formats the stored threshold in the document's energy unit; it is called after both
        /// updates and edits, so the box mirrors the stored value.
        /// </summary>
        void SetText(Command command, Document document, SelsaTo.Wrappers.V1.ParticleSystemWrapper wrapper)
        {
            var measureUnit = new EnergyMeasurementUnit(document.Units);
            command.Text = measureUnit.Format(wrapper.ContactEnergyThreshold);
        }
    }
    public class StoreContactImpactDataCapsule : TranslationCommandCapsule
    {
        public new const string CommandName = "SelsaTo.GranularContactAnalysis.CheckBoxes.StoreContactImpactData";
        public StoreContactImpactDataCapsule()
            : base(CommandName, () => Properties.Resources.StoreContactImpactDataText, null, () => Properties.Resources.StoreContactImpactDataHint)
        {
        }

        protected override void OnUpdate(Command command)
        {
            var doc = SimulationController.ActiveSimulationOrNull;
            command.IsEnabled = doc != null && !doc.Document.IsLocked && SimulationController.IsCurrentGranularActivated();
            // Checks the same conditions as IsEnabled except the lock, so a locked document still
            // gets IsChecked assigned, and it comes out false because IsEnabled is false.
            if (doc != null && SimulationController.IsCurrentGranularActivated())
            {
                command.IsChecked = command.IsEnabled && doc.Document.LoadDynamicsObjects().ParticleSystems[0].UseGranularContactAnalyzer;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            if (command.IsEnabled)
            {
                var doc = SimulationController.ActiveSimulationOrNull;
                if (doc != null && SimulationController.IsCurrentGranularActivated())
                {
                    var wrapper = doc.Document.LoadDynamicsObjects().ParticleSystems[0];
                    // Flips the flag directly on the wrapper, without ExecuteTask.
                    wrapper.UseGranularContactAnalyzer = !wrapper.UseGranularContactAnalyzer;
                }
            }
        }
    }
}
