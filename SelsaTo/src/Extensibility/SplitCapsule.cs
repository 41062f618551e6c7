using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using System.Collections.Generic;

namespace SelsaTo.Extensibility
{
    using Properties;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A capsule for the split functionality in SpaceClaim
    /// </summary>
    internal class SplitCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// The name of the command capsule.
        /// </summary>
        public const string CommandName = "SelsaTo.Split";
        
        /// <summary>
        /// Initializes a new instance of the SplitCapsule class.
        /// </summary>
        public SplitCapsule()
            : base(CommandName,
                   () => Resources.SplitText,
                   Resources.SplitImage,
                   () => Resources.SplitHint,
                   "Ribbon Edit",
                   "split")
        {
        }
        
        /// <summary>
        /// Initialize the Command object, setup Text, Hint, Guid, Image and ButtonLocation to be used by the Command.
        /// </summary>
        /// <param name="command">Command instance that will be executed.</param>
        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        /// <summary>
        /// Called when you need to update the settings of the command, like enabling/disabling
        /// </summary>
        /// <param name="command">The command.</param>
        protected override void OnUpdate(Command command)
        {
            base.OnUpdate(command);
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController != null)
            {
                Command.IsEnabled = simulationController.CanSplitSelection();
                // The disabled hint is set even when the command is enabled, so it only shows once
                // CanSplitSelection returns false.
                Command.DisabledHint = Resources.InvalidSelectionNeedTwoComponentsDisabledHint;
            }
            else
            {
                Command.IsEnabled = false;
                Command.DisabledHint = Resources.NoActiveSimulationDisabledHint;
            }
        }

        /// <summary>
        /// Called when the capsule is executed.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="context">The context.</param>
        /// <param name="buttonRect">The button rect.</param>
        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
            Window window = Window.ActiveWindow;
            if (window == null || simulationController == null)
            {
                return;
            }

            // The dynamics objects are loaded once, before the loop. Lookups inside the loop
            // therefore see this snapshot plus the wrappers' own changes.
            DynamicsObjects dynObjs = StructureUtils.LoadDynamicsObjects(simulationController.Document);
            DynamicsObjectsSelection dynObjsSelection = StructureUtils.LoadDynamicsObjectsSelection(window);
            List<IDocObject> selection = new List<IDocObject>();

            // Each selected sub rigid body becomes its own new rigid body, so N selected parts
            // give N new rigid bodies.
            foreach (SubRigidBodyWrapper subRigidBodyWrapper in dynObjsSelection.SubRigidBodiesFromRidigBodiesAndDesignObjects)
            {
                RigidBodyWrapper rigidBodyWrapper = RigidBodyWrapper.Create(simulationController.Document.MainPart);

                // The name is captured before the move, because it is used afterwards to name the
                // new body.
                var oldName = subRigidBodyWrapper.Name;
                
                // Removed the SubRigidBody from its previous owner.
                var parentRigidBodyWrapper = dynObjs.GetRigidBodyWrapperFromSubRigidBody(subRigidBodyWrapper);
                if (parentRigidBodyWrapper != null)
                {
                    // The part is removed from its old owner before being added to the new body,
                    // so it is never owned by two rigid bodies.
                    parentRigidBodyWrapper.RemoveSubRigidBody(subRigidBodyWrapper.Subject);
                }
                else
                {
                    Logger.Warning(simulationController.Document, "Split: SubRigidBody had no previous owner: \"{0}\"", subRigidBodyWrapper.Name);
                }
                
                rigidBodyWrapper.AddSubRigidBody(subRigidBodyWrapper.Subject, dynObjs);
                
                // A null parent gives no group lookup result here, and the new body is then left
                // ungrouped.
                BodyGroupWrapper previousBodyGroupWrapper = dynObjs.GetBodyGroupWrapperFromRigidBody(parentRigidBodyWrapper);
                if (previousBodyGroupWrapper != null)
                {
                    // The new body joins the same body group as the body it was split from.
                    previousBodyGroupWrapper.AddBody(rigidBodyWrapper);
                }

                selection.Add(rigidBodyWrapper.Subject);

                // The new rigid body takes its name from the split sub rigid body.
                StructureUtils.SetRigidBodyNameFromComponentName(rigidBodyWrapper, oldName);
            }

            // The controller is notified once, after all moves, rather than once per sub rigid
            // body.
            simulationController.OnRigidBodiesChanged();

            // The selection is replaced only when something was split, so an empty result leaves
            // the user's selection unchanged.
            if (selection.Count > 0)
            {
                window.ActiveContext.Selection = selection;
            }
        }
    }
}
