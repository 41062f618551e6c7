/*
 * Provides two ribbon commands for plotting the current selection. The submenu command shows and
 * enables itself only when there is an active window and an active simulation, and the selection
 * holds at least one constraint, rigid body or conveyor belt. The curve command uses the same
 * selection test and also requires the document to be unlocked. When run, it plots every selected
 * object against a shared time axis, either in a figure given earlier through SetFigure or in a
 * newly created one. The new curves are then passed to the plot setup capsule so that its panel
 * selects them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Entry for the submenu; it has no execute step and only decides whether the menu appears.
    /// </summary>
    public class AddToFigureSubMenuCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.AddToFigureSubMenu";

        public AddToFigureSubMenuCapsule()
            : base(CommandName, () => Resources.AddToPlotText, null, () => Resources.AddToPlotHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            Window _window = Window.ActiveWindow;
            SimulationController controller = SimulationController.ActiveSimulationOrNull;

            base.OnUpdate(command);

            if (_window != null && controller != null)
            {
                DynamicsObjectsSelection dObjectsSelection = StructureUtils.LoadDynamicsObjectsSelection(_window);

                // RigidBodiesWithRigidBodiesFromDesignObjects is the list tested here, so rigid
                // bodies reached through design objects count too; if all three lists are empty
                // the command is hidden.
                bool commandVisible = dObjectsSelection.Constraints.Count > 0 || dObjectsSelection.RigidBodiesWithRigidBodiesFromDesignObjects.Count > 0
                    || dObjectsSelection.ConveyorBelts.Count > 0;

                command.IsEnabled = commandVisible;
                command.IsVisible = commandVisible;
            }
            else
            {
                // IsChecked is also cleared in this branch, while the branch above leaves it
                // untouched.
                command.IsEnabled = false;
                command.IsChecked = false;
                command.IsVisible = false;
            }
        }
    }

    public class AddCurveToFigureCapsule : TranslationCommandCapsule
    {
        public const string CommandName = "SelsaTo.AddCurveToFigure";
        /// <summary>
        /// Target figure for new curves; null means a fresh figure is created on each execution.
        /// OnExecute never resets it, so it stays in use until SetFigure is called again.
        /// </summary>
        private IPlotFigure m_figure;

        public AddCurveToFigureCapsule()
            : base(CommandName, () => Resources.AddCurveToNewFigureText, null, () => Resources.AddCurveToNewFigureHint)
        {
            m_figure = null;
        }

        public void SetFigure(IPlotFigure figure)
        {
            m_figure = figure;
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }

        protected override void OnUpdate(Command command)
        {
            Window _window = Window.ActiveWindow;
            SimulationController controller = SimulationController.ActiveSimulationOrNull;

            base.OnUpdate(command);

            if (_window != null && controller != null)
            {
                DynamicsObjectsSelection dObjectsSelection = StructureUtils.LoadDynamicsObjectsSelection(_window);

                bool selectionValid = dObjectsSelection.Constraints.Count > 0 || dObjectsSelection.RigidBodiesWithRigidBodiesFromDesignObjects.Count > 0
                    || dObjectsSelection.ConveyorBelts.Count > 0;

                // Unlike the submenu, visibility is never changed here; the command only greys out
                // when the selection has none of the three object kinds or the document is locked.
                command.IsEnabled = selectionValid && !_window.Document.IsLocked;
            }
            else
            {
                command.IsEnabled = false;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            Window _window = Window.ActiveWindow;
            SimulationController controller = SimulationController.ActiveSimulationOrNull;
            if (_window != null && controller != null)
            {
                DynamicsObjects dObjects = StructureUtils.LoadDynamicsObjects(controller.Document);
                DynamicsObjectsSelection dObjectsSelection = StructureUtils.LoadDynamicsObjectsSelection(_window);
                IPlotFigure _figure;

                // Name example: with two figures already in the plot, Figures.ToList().Count is 2,
                // so the new figure is named DefaultFigureName followed by "2".
                if (m_figure == null)
                {
                    _figure = dObjects.Plot.AddFigure(Resources.DefaultFigureName + dObjects.Plot.Figures.ToList().Count.ToString());
                }
                else
                {
                    _figure = m_figure;
                }

                // Every curve added in this call uses this x axis, which is requested with the
                // simulation wrapper and "time".
                IPlotAxis xAxis = dObjects.Plot.GetOrCreateAxis(dObjects.SimWrapper, "time");

                List<IPlotCurve> _plotCurves = new List<IPlotCurve>();

                // Curves are added in the fixed order constraints, rigid bodies, conveyor belts.
                // Each object gets its y axis requested with an empty string, and its colour comes
                // from the table at the figure's NumCurvesAdded value, read just before each
                // AddCurve.
                foreach (ConstraintWrapper cW in dObjectsSelection.Constraints)
                {
                    IPlotAxis yAxis = dObjects.Plot.GetOrCreateAxis(cW, "");
                    IPlotCurve _plotCurve = dObjects.Plot.AddCurve(_figure, SpaceClaimUtils.GetColorFromTable(_figure.NumCurvesAdded), xAxis, yAxis);
                    _plotCurves.Add(_plotCurve);
                }

                foreach (RigidBodyWrapper rW in dObjectsSelection.RigidBodiesWithRigidBodiesFromDesignObjects)
                {
                    IPlotAxis yAxis = dObjects.Plot.GetOrCreateAxis(rW, "");
                    IPlotCurve _plotCurve = dObjects.Plot.AddCurve(_figure, SpaceClaimUtils.GetColorFromTable(_figure.NumCurvesAdded), xAxis, yAxis);
                    _plotCurves.Add(_plotCurve);
                }

                foreach (ConveyorBeltWrapper cbW in dObjectsSelection.ConveyorBelts)
                {
                    IPlotAxis yAxis = dObjects.Plot.GetOrCreateAxis(cbW, "");
                    IPlotCurve _plotCurve = dObjects.Plot.AddCurve(_figure, SpaceClaimUtils.GetColorFromTable(_figure.NumCurvesAdded), xAxis, yAxis);
                    _plotCurves.Add(_plotCurve);
                }
    
                // Hands the figure and the curves just made to the plot setup panel, which selects
                // them by Id.
                ModificationManager.PlotSetupCapsule.SetSelection(_figure, _plotCurves);
            }
        }
    }
}
