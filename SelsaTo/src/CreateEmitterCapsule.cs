/*
 * Creates emitters from the current selection with the default particle radius and flow rate, and
 * holds the shared creation routine that EmitterTool also calls. The routine rejects a body
 * already used as a sensor or an emitter with an error status; otherwise it performs the creation
 * inside a named SpaceClaim task.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;

using System.Drawing;

namespace SelsaTo
{
    public class CreateEmitterCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.Granular.CreateEmitter";

        public CreateEmitterCapsule() :
        base(CommandName,
            () => Properties.Resources.CreateEmitterCapsuleText,
            Properties.Resources.Emitter16x16Image,
            () => Properties.Resources.CreateEmitterCapsuleHint, "Emitter")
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
            if (win != null && simController != null)
            {
                DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(win);
                // Enabled only when the selection can become a sensor or emitter and the licence
                // and granular activation checks pass.
                command.IsEnabled = simController.CanSetAsSensorOrEmitter(selection) && LicenseControl.IsGranularEnabled && Window.ActiveWindow != null && simController != null && SimulationController.IsCurrentGranularActivated();
                command.DisabledHint = Properties.Resources.CreateEmitterCapsuleDisableHint;
            }
            else
            {
                // Without an active window or simulation, the command is both disabled and
                // unchecked.
                command.IsEnabled = false;
                command.IsChecked = false;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Window win = Window.ActiveWindow;
            SimulationController simController = SimulationController.ActiveSimulationOrNull;
            if (win != null && simController != null)
            {
                DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(win);
                // Each selected geometry is handled separately, so one rejected body only reports
                // an error and the loop continues with the rest.
                foreach (GeometryWrapper geo in selection.GeometriesWithGeometriesFromDesignObjects)
                {
                    // Always uses the wrapper defaults, not the values set in EmitterTool's option
                    // boxes.
                    EmitterUtils.CreateEmitterOnDesignBodyMesh(geo.DesignBodyMesh, ParticleSystemWrapper.DEFAULT_PARTICLE_DIAMETER / 2, EmitterWrapper.DEFAULT_FLOW_RATE);
                }
            }
        }
    }

    public static class EmitterUtils
    {
        // more general definition, allows for the creation of emitters with specified radius and flow rate
        public static bool CreateEmitterOnDesignBodyMesh(DesignBodyMesh desBody, double particleRadius, double emitterFlow)
        {
            // Requires an active simulation: ActiveSimulationOrNull is dereferenced directly, so a
            // null controller throws NullReferenceException.
            DynamicsObjects dynamicsObjects = StructureUtils.LoadDynamicsObjects(SimulationController.ActiveSimulationOrNull.Document);
            SensorWrapper sensor = dynamicsObjects.GetSensorFromDesignBodyMesh(desBody);

            // The sensor check runs before the emitter check, so a body that is a sensor always
            // reports the sensor message.
            if (sensor != null)
            {
                Application.ReportStatus(Properties.Resources.InvalidEmitterOperationSensorText, StatusMessageType.Error, null);
                return false;
            }

            EmitterWrapper emitter = dynamicsObjects.GetEmitterFromDesignBodyMesh(desBody);
            if (emitter != null)
            {
                Application.ReportStatus(Properties.Resources.InvalidEmitterOperationText, StatusMessageType.Error, null);
                return false;
            }
            GeometryWrapper geo = dynamicsObjects.GetGeometryFromDesignBodyMesh(new DesignBodyKey(desBody));

            // The geometry work runs inside a task labelled with the CreateEmitterTaskText
            // resource.
            SpaceClaimUtils.ExecuteTask(Properties.Resources.CreateEmitterTaskText,
                new Task(() =>
                {
                    GranularUtils.CreateEmitterOnDesignSolid(desBody, particleRadius, emitterFlow);
                })
                );

            return false;
        }
    }
}
