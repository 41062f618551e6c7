/*
 * Drives interactive emitter placement: EmitterToolCapsule first executes an update command and
 * then sets a new EmitterTool on the active window, and UpdateEmitterToolCapsule copies the first
 * particle system's density and radius into the tool's static fields. EmitterTool binds three
 * option text boxes to those static fields, which persist across tool instances and windows. While
 * enabled, the tool lets the user pick a closed body inside a component, and a left click creates
 * an emitter on it with the current radius and flow rate.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Modeler;
using SelsaTo.Wrappers.V1;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelsaTo
{
    class EmitterToolCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// UpdateEnabled looks the command up through Command.GetCommand with this name, so it must
        /// stay equal to the identifier string passed to the base constructor below.
        /// </summary>
        public const string CommandName = "SelsaTo.Granular.EmitterTool";

        public EmitterToolCapsule() :
        base("SelsaTo.Granular.EmitterTool",
        () => Properties.Resources.CreateEmitterText,
        Properties.Resources.emitter32x32,
        () => Properties.Resources.CreateEmitterHint)
        {}
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            Window win = Window.ActiveWindow;

            SimulationController simController = SimulationController.ActiveSimulationOrNull;
            UpdateEnabled();

            // Shows the button as pressed exactly while an EmitterTool is the active window's
            // tool.
            command.IsChecked = win != null && (win.ActiveTool is EmitterTool);
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Window win = Window.ActiveWindow;
            if (win != null &&
                win.Document != null)
            {
                Document doc = win.Document;

                // Runs before the tool is created, so the static density and radius are refreshed
                // before OnInitialize writes them into the text boxes.
                Extensibility.GranularModificationManager.UpdateEmitterToolValuesCapsule.Command.Execute();

                win.SetTool(new EmitterTool());
            }
        }

        public static void UpdateEnabled()
        {
            Command command = Command.GetCommand(CommandName);
            // All four conditions must hold; losing the licence, the active window, the active
            // simulation or granular activation disables the command.
            command.IsEnabled = LicenseControl.IsGranularEnabled && Window.ActiveWindow != null && SimulationController.ActiveSimulationOrNull != null  && SimulationController.IsCurrentGranularActivated();
        }
    }

    public class UpdateEmitterToolCapsule : CommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.UpdateEmitterTool";

        public UpdateEmitterToolCapsule() : base("SelsaTo.Granular.UpdateEmitterTool", "", null, "") { }
        
        protected override void OnUpdate(Command command)
        {
            // Needs only an active window and simulation; unlike the tool command, it does not
            // check the licence or granular activation.
            command.IsEnabled = Window.ActiveWindow != null && SimulationController.ActiveSimulationOrNull != null;
        }
        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            SimulationController simController = SimulationController.ActiveSimulationOrNull;
            if (simController != null)
            {
                DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(simController.Document);
                // Only the first particle system is read; with none, the static values keep
                // whatever they held before.
                if (dos.ParticleSystems.Count > 0)
                {
                    ParticleSystemWrapper Particle = dos.ParticleSystems[0];
                    // Density comes from the particle system's material through MaterialManager,
                    // not from the particle system itself.
                    EmitterTool.ParticleBulkDensity = MaterialManager.TryGetGranularDensity(new Material(Particle.Material));
                    EmitterTool.ParticleRadius = Particle.ParticleRadius;

                }
            }
        }
    }

    public class EmitterTool : Tool
    {
        /// <summary>
        /// Shared by all EmitterTool instances; starts at the wrapper default and is overwritten by
        /// UpdateEmitterToolCapsule or by the option text boxes.
        /// </summary>
        private static double m_particleBulkDensity = ParticleSystemWrapper.DEFAULT_PARTICLE_BULK_DENSITY;
        private static double m_emiterFlow = EmitterWrapper.DEFAULT_FLOW_RATE;
        /// <summary>
        /// The radius is what is stored, so the default diameter is halved: a diameter of 0.002
        /// gives a radius of 0.001.
        /// </summary>
        private static double m_particleRadius = ParticleSystemWrapper.DEFAULT_PARTICLE_DIAMETER / 2;

        public static double EmitterFlow { get { return m_emiterFlow;} set { m_emiterFlow = value; } }
        public static double ParticleBulkDensity { get { return m_particleBulkDensity; } set { m_particleBulkDensity = value; } }
        public static double ParticleRadius { get { return m_particleRadius; } set { m_particleRadius = value; } }

        /// <summary>
        /// Keeps each text box with the exact delegate created for it, because removing an event
        /// handler with -= only works when given the same delegate instance that was added.
        /// </summary>
        private Dictionary<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>> m_doubleTextChangedEventHandles = new Dictionary<OptionUtils.IDynamicsTextBox, EventHandler<CommandTextChangedEventArgs>>();

        public EmitterTool() : base(InteractionMode.Solid) {}

        protected override void OnInitialize()
        {
            ResetTool();

            InitializeAndAddTextBox<Extensibility.EmitterMassFlowTextBox>(() => EmitterFlow, value => EmitterFlow = value);
            InitializeAndAddTextBox<Extensibility.ParticleDensityTextBox>(() => ParticleBulkDensity, value => ParticleBulkDensity = value);
            // The box shows and accepts a diameter while the field holds a radius: typing 4 stores
            // a radius of 2, and a radius of 2 is displayed as 4.
            InitializeAndAddTextBox<Extensibility.ParticleDiameterTextBox>(() => 2 * ParticleRadius, value => ParticleRadius = value / 2);
            
        }
        protected override void OnEnable(bool enable)
        {
            // The handlers built once in OnInitialize are attached on enable and detached on
            // disable, so this tool reacts to the text boxes only while it is enabled.
            if (enable)
            {
                // Add handlers on this tool activation
                foreach (var pair in m_doubleTextChangedEventHandles)
                {
                    pair.Key.Command.TextChanged += pair.Value;
                }

            }
            else
            {
                // Remove handlers on tool exit
                foreach (var pair in m_doubleTextChangedEventHandles)
                {
                    pair.Key.Command.TextChanged -= pair.Value;
                }
            }
        }

        private void SetupToolGuide()
        {
        }

        private void ResetTool()
        {
            SelectionTypes = new List<Type>()
            {
                typeof(IDesignFace), typeof(IDesignBody)
            };

            Window.ActiveContext.SecondarySelection = new IDocObject[0];
            StatusText = Properties.Resources.EmitterToolStatusText;
        }

        protected override IDocObject AdjustSelection(IDocObject docObject)
        {
            //Case 1: Design body is part of a component
            if (docObject.GetAncestor<Component>() == null)
            {
                return null;
            }
            // A face is replaced by its parent design body, but only when that body has non-zero
            // volume and its shape is a closed Body; otherwise nothing is selected. Objects that
            // are not faces pass through unchanged.
            if (docObject is IDesignFace designFace)
            {
                IDesignBody designBody = designFace.Parent;
                SpaceClaim.Api.V251.Geometry.IShape shape = designBody.Master.Shape;

                //If the solid has no volume, it is deemed not solid (haha) and is not selectable
                if (SpaceClaim.Api.V251.Geometry.Accuracy.EqualVolumes(designBody.Master.Shape.Volume, 0.0))
                {
                    return null;
                }
                if (shape == null)
                {
                    return null;
                }
                    

                Body body = shape as Body;
                if (body == null)
                {
                    return null;
                }
                    

                if (!body.IsClosed)
                {
                    return null;
                }
                    

                return designBody;
            }
            return docObject;
        }

        protected override bool OnMouseDown(System.Drawing.Point cursorPos, SpaceClaim.Api.V251.Geometry.Line cursorRay, System.Windows.Forms.MouseButtons button)
        {
            
            // Buttons other than the left one return false, leaving the click unhandled by this
            // tool.
            if (!button.Equals(System.Windows.Forms.MouseButtons.Left))
            {
                return false;
            }
            // A left click with no preselected design body is consumed without creating anything.
            if (!(InteractionContext.Preselection is IDesignBody dBody))
            {
                return true;
            }
            // Uses the current static radius and flow rate, which the option boxes may have
            // changed since the tool started.
            EmitterUtils.CreateEmitterOnDesignBodyMesh(dBody.ToDesignBodyMesh(), ParticleRadius, EmitterFlow);
            // Restores the selection filters, clears the secondary selection and resets the status
            // text, so another body can be picked right away.
            ResetTool();

            return true;
        }

        /// <summary>
        /// Takes the shared instance of text box type T, initialises it, records its change handler
        /// for OnEnable and shows the property's current value in the active document's units. It
        /// needs an active window with a document. Adding the same text box twice to one tool would
        /// make Dictionary.Add throw ArgumentException.
        /// </summary>
        private void InitializeAndAddTextBox<T>(Func<double> getProperty, Action<double> setProperty) where T : OptionUtils.DynamicsTextBox<T>, new()
        {

            T textbox = OptionUtils.DynamicsControl<T>.Instance;
            textbox.Initialize();

            m_doubleTextChangedEventHandles.Add(textbox, OptionUtils.GetDoubleTextChangedEventHandler<T>(getProperty, setProperty));
            textbox.SetText(getProperty(), Window.ActiveWindow.Document.Units);
        }

        public override string OptionsXml { get { return Properties.Resources.EmitterToolOptions; } }


    }
}
