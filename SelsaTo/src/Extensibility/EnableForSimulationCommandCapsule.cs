/*
 * Offers two context commands that switch the selected constraints, geometries and sub rigid
 * bodies into or out of the simulation. A shared base class holds the target state. OnUpdate loads
 * the document's dynamics objects and the window's selection, shows the command only when some
 * selected item's hierarchical enable state differs from that target, and picks its caption by
 * which kinds differ. OnExecute walks the same three selections and sets the target state on each
 * differing item. The two concrete commands differ only in command name and target state.
 */
using SpaceClaim.Api.V251;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;
using SelsaTo.Utils.Physics;
using System.Drawing;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.Extensibility
{
    public abstract class EnableDisableForSimulationCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// True for the enable command and false for the disable command; an item is actionable
        /// whenever GetHierarchicalEnable, evaluated against the loaded dynamics objects, is not
        /// equal to this.
        /// </summary>
        private bool m_enable;

        public EnableDisableForSimulationCapsule(string commandName, bool enable) : base(commandName)
        {
            m_enable = enable;
        }

        protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
        {
            base.OnInitialize(command);
        }

        /// <summary>
        /// Recomputed on each update, so visibility and caption follow the current selection and
        /// item states.
        /// </summary>
        protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
        {
            base.OnUpdate(command);
            Window window = Window.ActiveWindow;
            if (window != null && window.Document != null)
            {
                bool constraintFound = false;
                bool geometryFound = false;
                bool componentFound = false;
                DynamicsObjects dynOb = StructureUtils.LoadDynamicsObjects(window.Document);
                DynamicsObjectsSelection dynSel = StructureUtils.LoadDynamicsObjectsSelection(window);

                // Each flag only records whether at least one item of its kind differs from the
                // target; later matches leave it true.
                foreach (ConstraintWrapper constraint in dynSel.Constraints)
                {
                    if (constraint.GetHierarchicalEnable(dynOb) != m_enable)
                        constraintFound = true;
                }

                // The geometry and sub rigid body loops use the selection's expanded collections,
                // the same ones OnExecute later changes.
                foreach (GeometryWrapper geometry in dynSel.GeometriesWithGeometriesFromDesignObjects)
                {
                    if (geometry.GetHierarchicalEnable(dynOb) != m_enable)
                        geometryFound = true;
                }

                foreach (SubRigidBodyWrapper component in dynSel.SubRigidBodiesWithSubRigidBodiesFromComponents)
                {
                    if (component.GetHierarchicalEnable(dynOb) != m_enable)
                        componentFound = true;
                }

                command.IsEnabled = (window != null);
                // Hidden when nothing selected would change, for example choosing enable when
                // every selected item is already enabled.
                command.IsVisible = (window != null) && (constraintFound || geometryFound || componentFound);
                if (command.IsVisible)
                {
                    // Two or more differing kinds give the general caption: constraint plus
                    // geometry differing shows the General text, while a lone differing component
                    // shows the Component text. Single kinds are tested in the order constraint,
                    // component, geometry.
                    if ((constraintFound && componentFound) || (constraintFound && geometryFound) || (componentFound && geometryFound))
                    {
                        if (m_enable)
                        {
                            command.Text = Properties.Resources.CanEnableForSimulationGeneralText;
                            command.Hint = Properties.Resources.CanEnableForSimulationGeneralHint;
                        }
                        else
                        {
                            command.Text = Properties.Resources.CanDisableForSimulationGeneralText;
                            command.Hint = Properties.Resources.CanDisableForSimulationGeneralHint;
                        }
                    }
                    else if (constraintFound)
                    {
                        if (m_enable)
                        {
                            command.Text = Properties.Resources.CanEnableForSimulationConstraintText;
                            command.Hint = Properties.Resources.CanEnableForSimulationConstraintHint;
                        }
                        else
                        {
                            command.Text = Properties.Resources.CanDisableForSimulationConstraintText;
                            command.Hint = Properties.Resources.CanDisableForSimulationConstraintHint;
                        }
                    }
                    else if (componentFound)
                    {
                        if (m_enable)
                        {
                            command.Text = Properties.Resources.CanEnableForSimulationComponentText;
                            command.Hint = Properties.Resources.CanEnableForSimulationComponentHint;
                        }
                        else
                        {
                            command.Text = Properties.Resources.CanDisableForSimulationComponentText;
                            command.Hint = Properties.Resources.CanDisableForSimulationComponentHint;
                        }
                    }
                    else if (geometryFound)
                    {
                        if (m_enable)
                        {
                            command.Text = Properties.Resources.CanEnableForSimulationGeometryText;
                            command.Hint = Properties.Resources.CanEnableForSimulationGeometryHint;
                        }
                        else
                        {
                            command.Text = Properties.Resources.CanDisableForSimulationGeometryText;
                            command.Hint = Properties.Resources.CanDisableForSimulationGeometryHint;
                        }
                    }

                }
                // Leaves here whenever a window and document exist, so the reset below applies
                // only without them.
                return;
            }
            // No active window or document: the command is disabled, hidden and unchecked.
            command.IsEnabled = false;
            command.IsVisible = false;
            command.IsChecked = false;

        }

        /// <summary>
        /// Applies the same per-item test as OnUpdate, so items already at the target state are
        /// left untouched.
        /// </summary>
        protected override void OnExecute(SpaceClaim.Api.V251.Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
        {
            Window window = Window.ActiveWindow;
            if (window != null)
            {
                DynamicsObjects dynOb = StructureUtils.LoadDynamicsObjects(window.Document);
                DynamicsObjectsSelection dynSel = StructureUtils.LoadDynamicsObjectsSelection(window);

                // Runs on the document before any of the three loops changes an enable state.
                SpaceClaimUtils.CheckAndJumpBackIfLocked(window.Document);

                foreach (ConstraintWrapper constraint in dynSel.Constraints)
                {
                    if (constraint.GetHierarchicalEnable(dynOb) != m_enable)
                    {
                        constraint.Enable = m_enable;
                    }
                }

                foreach (GeometryWrapper geometry in dynSel.GeometriesWithGeometriesFromDesignObjects)
                {
                    if (geometry.GetHierarchicalEnable(dynOb) != m_enable)
                    {
                        geometry.Enable = m_enable;
                    }
                }

                foreach (SubRigidBodyWrapper component in dynSel.SubRigidBodiesWithSubRigidBodiesFromComponents)
                {
                    if (component.GetHierarchicalEnable(dynOb) != m_enable)
                    {
                        // Sub rigid bodies change through SetEnable with the dynamics objects,
                        // while constraints and geometries take a direct Enable assignment.
                        component.SetEnable(m_enable, dynOb);
                    }                      
                }

            }
        }
    }

    /// <summary>
    /// Target state true: available when the selection holds something not yet enabled.
    /// </summary>
    class EnableForSimulationCapsule : EnableDisableForSimulationCapsule
    {
        public static string CommandName = "SelsaTo.EnableForSimulation";

        public EnableForSimulationCapsule() : base(CommandName, true) { }
    }

    /// <summary>
    /// Target state false: available when the selection holds something still enabled.
    /// </summary>
    class DisableForSimulationCapsule : EnableDisableForSimulationCapsule
    {
        public static string CommandName = "SelsaTo.DisableForSimulation";

        public DisableForSimulationCapsule() : base(CommandName, false) { }
    }
}
