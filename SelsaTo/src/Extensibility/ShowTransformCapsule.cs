/*
 * Gathers transform data for the dynamics objects selected in the active window and shows it as
 * text in a message box. For each selected rigid body it lists the current and start transforms,
 * plus the simulation body's transform while a simulation runs. For each sub rigid body it lists
 * the first placement, the placement chain and the master placement of every component up its
 * ancestor chain. For each constraint it lists the original transform and whether the constraint
 * has moved. OnUpdate leaves the command hidden and disabled.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Wrappers.V1;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{
    class ShowTransformCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.ShowTransform";
        public ShowTransformCapsule()
            : base(CommandName, () => SelsaTo.Properties.Resources.ShowTransformText, SelsaTo.Properties.Resources.SelectDependentComponentsImage, () => "")
        {

        }

        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            command.IsEnabled = (Window.ActiveWindow != null && StructureUtils.TryGetSimulationController(Window.ActiveWindow) != null);
            command.IsVisible = false;
            command.IsEnabled = false;
        }
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            Window window = Window.ActiveWindow;
            if(window!=null)
            {
                // Loaded once and passed to every body's GetCurrentTransform call in the loop
                // below.
                DynamicsObjects DyObjs = StructureUtils.LoadDynamicsObjects(window.Document);		
                string transformString = "";
                DynamicsObjectsSelection DyObjsSel = StructureUtils.LoadDynamicsObjectsSelection(window);
                // The controller is read only inside the rigid-body loop, to decide whether the
                // simulation-side transform can be added.
                SimulationController simC = StructureUtils.TryGetSimulationController(window.Document);
                foreach(RigidBodyWrapper body in DyObjsSel.RigidBodies)
                {
                    transformString += "RigidBody " + body.Name + " Transform: " + ConversionUtils.ToString(body.GetCurrentTransform(DyObjs),true) + "\n\n";
                    transformString += "RigidBody StartTransform: " + ConversionUtils.ToString(body.StartTransform, true) + "\n\n";
                    // The simulation-side body is looked up through the body's Subject, and only
                    // while simulating.
                    if(simC.IsSimulating)
                    { 
                       transformString += "AgxRigidBody Transform: " + ConversionUtils.ToString(simC.SimulationData.GetAgxBody(body.Subject).getTransform(), true) + "\n\n";
                    }
                }
                foreach(SubRigidBodyWrapper subBody in DyObjsSel.SubRigidBodiesWithSubRigidBodiesFromComponents)
                {
                    transformString += "SubRigidBody " + subBody.Name + " First Transform: " + ConversionUtils.ToString(subBody.FirstComponentPlacement, true) + "\n\n";
                    transformString += "Placement Chain: " + ConversionUtils.ToString(subBody.PlacementChain, true) + "\n\n";
                    IComponent comp = subBody.Component;
                    // Walks from the sub body's component up through its IComponent ancestors
                    // until GetAncestor returns null. For example, a component nested inside two
                    // others yields three lines.
                    while (comp != null)
                    {
                        // Prints the placement of the component's Master rather than anything
                        // taken from the component itself.
                        transformString += "Component " + comp.Name + " Transform: " + ConversionUtils.ToString(comp.Master.Placement, true) + "\n\n";
                        comp = comp.GetAncestor<IComponent>();
                    }

                }
                foreach(ConstraintWrapper con in DyObjsSel.Constraints)
                {
                    // Each constraint adds its original transform followed by its moved flag.
                    transformString += "Constraint " + con.Name + " Original Transform: " + ConversionUtils.ToString(con.OriginalTransform, true);
                    transformString += "Constraint has moved: " + con.HasMovedFromOriginal;
                }
                // With no active window nothing is shown. An empty selection shows an empty
                // message box.
                MessageBox.Show(transformString);
            }
        }
    }
}
