/*
 * Provides the color-by commands that switch the active simulation's rigid-body coloring mode and
 * show a matching legend panel. Each ColorByTypeCapsule subclass fixes one ColorByType. Executing
 * it sets that mode on the controller, turns rigid-body rendering on and raises
 * ToggleColorByCapsule's static ToggleColor event. Every ColorByTypeCapsule instance listens to
 * that event, so on each toggle the instance whose type matches shows its legend tab and the
 * others close theirs. The legend tab is hosted under ColorByTypePanelCapsule's command, whose
 * text, hint and visibility all color-by commands share.
 */
using SelsaTo.Gui;
using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using System.Collections.Generic;
using Legend = SelsaTo.Gui.LegendModel.Legend;

namespace SelsaTo.Extensibility
{
    /// <summary>
    /// Command with empty text and hint whose only job is to own the legend panel tab;
    /// ColorByTypeCapsule.Toggle copies the active color-by command's text and hint into it before
    /// showing the tab.
    /// </summary>
    public class ColorByTypePanelCapsule : TranslationCommandCapsule
    {
        private const string commandName = "SelsaTo.ColorByTypePanel";
        public ColorByTypePanelCapsule()
            : base(commandName,
                   () => "",
                   null,
                   () => "")
        {
        }
    }

    /// <summary>
    /// Base for one color-by mode; subclasses that want a legend must assign Legends before calling
    /// base.OnExecute, because the toggle event raised there reads them synchronously.
    /// </summary>
    public class ColorByTypeCapsule : TranslationCommandCapsule
    {
        /// <summary>
        /// Legend entries for this mode; while the list is empty, which is the default and is never
        /// changed by ColorByBodyCapsule, Toggle opens no panel.
        /// </summary>
        protected List<Legend> Legends
        {
            get; set;
        } = new List<Legend>();

        private ColorByType m_type;
        private DynamicsElementHost m_legendForm;
        /// <summary>
        /// Legend tab opened by ShowLegend; null means no tab is open, and every hide path closes
        /// it and resets it to null so the next ShowLegend builds a new one.
        /// </summary>
        private PanelTab m_tab;

        public ColorByTypeCapsule(string commandName, System.Func<string> label, System.Func<string> hint, ColorByType type)
            : base(commandName,
                   label,
                   null,
                   hint)
        {
            m_type = type;
            // Subscribes to the static event, so each constructed capsule reacts to every toggle,
            // whichever command raised it.
            ToggleColorByCapsule.ToggleColor += Toggle;
        }

        protected void Toggle(object sender, ToggleColorByCapsule.ToggleEventArgs e)
        {
            var simulationController = SimulationController.ActiveSimulationOrNull;
            if(simulationController == null)
            {
                ModificationManager.ColorByTypePanelCapsule.Command.IsVisible = false;
                m_tab?.Close();
                m_tab = null;
                return;
            }

            // With rendering off or another mode selected, this capsule's legend must not stay
            // open, so it hides the shared panel command and closes its own tab.
            if(!simulationController.RenderRigidBodies || simulationController.ColorByType != m_type)
            {
                ModificationManager.ColorByTypePanelCapsule.Command.IsVisible = false;
                m_tab?.Close();
                m_tab = null;
                return;
            }

            if (simulationController.ColorByType == m_type && Legends.Count > 0)
            {
                // Deferred with BeginInvoke; the lambda reads Legends when it runs, not when it is
                // queued.
                SpaceClaimUtils.BeginInvoke(() => {
                    ModificationManager.ColorByTypePanelCapsule.Command.Text = this.Command.Text;
                    ModificationManager.ColorByTypePanelCapsule.Command.Hint = this.Command.Hint;
                    ModificationManager.ColorByTypePanelCapsule.Command.IsVisible = true;
                    ShowLegend(Legends);
                });
            }
            
        }

        protected override void OnUpdate(Command command)
        {

            base.OnUpdate(command);
            var simulationController = SimulationController.ActiveSimulationOrNull;
            if(simulationController != null)
            {
                command.IsEnabled = true;
                // The checked state mirrors the controller, so only the command whose type matches
                // the current ColorByType appears checked.
                command.IsChecked = simulationController.ColorByType == m_type;
            } else
            {
                // Without an active simulation DoToggleColor raises no event, so the legend panel
                // is torn down here as well as in Toggle.
                ModificationManager.ColorByTypePanelCapsule.Command.IsVisible = false;
                m_tab?.Close();
                m_tab = null;
                command.IsEnabled = false;
                command.IsChecked = false;
            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            var simulationController = SimulationController.ActiveSimulationOrNull;
            if (simulationController != null)
            {
                // Forces rendering on, so choosing a mode while colors are toggled off turns them
                // back on.
                simulationController.ColorByType = m_type;
                simulationController.RenderRigidBodies = true;
                // DoToggleColor builds its own event arguments from the controller, so these
                // arguments are not what subscribers receive.
                ToggleColorByCapsule.DoToggleColor(this, new ToggleColorByCapsule.ToggleEventArgs() { NewState = simulationController.RenderRigidBodies, ColorByType = m_type });
            }
        }

        /// <summary>
        /// The legends argument is used only when no tab exists; an already open tab is just
        /// activated and keeps the LegendModel it was built with.
        /// </summary>
        public void ShowLegend(List<Legend> legends)
        {
            if(m_tab == null)
            {
                var legendModel = new LegendModel(legends);
                var legendView = new LegendView();
                legendView.DataContext = legendModel;
                m_legendForm = new DynamicsElementHost() { Child = legendView};
                // The tab is created under the shared panel command and placed in the command
                // panel.
                m_tab = SpaceClaim.Api.V251.PanelTab.Create(ModificationManager.ColorByTypePanelCapsule.Command, m_legendForm, Panel.CommandPanel);
            }
            else
            {
                m_tab.Activate();
            }
        }
    }

    public class ColorByBodyCapsule : ColorByTypeCapsule
    {
        private static string CommandName = "SelsaTo.ColorByBody";

        /// <summary>
        /// Sets no Legends, so Toggle never opens a legend panel for the rigid-body mode.
        /// </summary>
        public ColorByBodyCapsule() :
            base(CommandName,
                   () => Resources.ColorByBodyText,
                   () => Resources.ColorByBodyHint,
                   ColorByType.RIGID_BODY)
        { }
    }

    public class ColorByMotionCapsule : ColorByTypeCapsule
    {
        private static string CommandName = "SelsaTo.ColorByMotion";
        public ColorByMotionCapsule() :
            base(CommandName,
                   () => Resources.ColorByMotionText,
                   () => Resources.ColorByMotionHint,
                   ColorByType.MOTION_CONTROL)
        { }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            // Four fixed entries stacked 15 apart, with tops at 0, 15, 30 and 45.
            var itemHeight = 15;
            Legends = new List<Legend>()
            {
                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.MOTION_CONTROL_DYNAMICS_COLOR,
                    Label = Resources.DynamicsType,
                    LabelVisible = true,
                    LegendTopPosition = 0
                },

                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.MOTION_CONTROL_STATIC_COLOR,
                    Label = Resources.StaticType,
                    LabelVisible = true,
                    LegendTopPosition = itemHeight
                },

                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.MOTION_CONTROL_KINEMATICS_COLOR,
                    Label = Resources.KinematicsType,
                    LabelVisible = true,
                    LegendTopPosition = itemHeight * 2
                },

                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.MOTION_CONTROL_DISABLED_COLOR,
                    Label = Resources.Disable,
                    LabelVisible = true,
                    LegendTopPosition = itemHeight * 3
                },
            };

            base.OnExecute(command, context, buttonRect);
        }
    }

    public class ColorByMassPropertiesComplexityCapsule : ColorByTypeCapsule
    {
        private static string CommandName = "SelsaTo.ColorByMassPropertiesComplexity";
        public ColorByMassPropertiesComplexityCapsule() :
            base(CommandName,
                   () => Resources.ColorByMassPropertiesText,
                   () => Resources.ColorByMassPropertiesHint,
                   ColorByType.MASSPROPERTIES_DURATION)
        { }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            // Finds the controller through the active window and returns before base.OnExecute
            // when there is none, so the mode stays unchanged.
            var window = Window.ActiveWindow;
            var simulationController = window == null ? null : StructureUtils.TryGetSimulationController(window);
            if (simulationController == null)
                return;
            // Complexity is recomputed for the document's dynamics objects before the legend is
            // built.
            simulationController.MassPropertiesManager.RefreshGeometryComplexity(StructureUtils.LoadDynamicsObjects(simulationController.Document));
            var itemHeight = 9;
            List<Legend> geometryComplexityLegends = new List<Legend>();
            var numLegendItems = GeometryComplexity.Colors.Count;

            // Positions count down from the number of colors; with 5 colors the tops are 45, 36,
            // 27, 18 and 9, so the first color sits lowest.
            foreach (var color in GeometryComplexity.Colors.Values)
                geometryComplexityLegends.Add(new Legend()
                {
                    Color = color,
                    LabelVisible = false,
                    LegendTopPosition = itemHeight * (numLegendItems - geometryComplexityLegends.Count)
                });

            // The first entry is labeled low and the last high; with a single color both indices
            // are 0 and the high label wins, and an empty Colors collection makes index 0 out of
            // range.
            var idxHigh = geometryComplexityLegends.Count - 1;
            geometryComplexityLegends[0].LabelVisible = true;
            geometryComplexityLegends[0].Label = Resources.GeometryComplexityLowLabel;
            geometryComplexityLegends[idxHigh].LabelVisible = true;
            geometryComplexityLegends[idxHigh].Label = Resources.GeometryComplexityHighLabel;

            // Count is N here, so the undefined entry goes at itemHeight times N+2; with 5 colors
            // that is 63, leaving one empty slot below the lowest color at 45.
            geometryComplexityLegends.Add(new Legend()
            {
                Color = GeometryComplexity.NO_COLOR,
                Label = Resources.GeometryComplexityUndefinedLabel,
                LabelVisible = true,
                LegendTopPosition = itemHeight * (geometryComplexityLegends.Count + 2)
            });

            // Assigned before base.OnExecute so the toggle event sees the new list.
            Legends = geometryComplexityLegends;
            base.OnExecute(command, context, buttonRect);
        }
    }

    public class ColorByGeometryShapeCapsule : ColorByTypeCapsule
    {
        private static string CommandName = "SelsaTo.ColorByGeometryShape";
        public ColorByGeometryShapeCapsule() :
            base(CommandName,
                   () => Resources.ColorByGeometryShapeText,
                   () => Resources.ColorByGeometryShapeHint,
                   ColorByType.GEOMETRY_SHAPE)
        { }

        protected override void OnExecute(Command command, ExecutionContext context, System.Drawing.Rectangle buttonRect)
        {
            // Six fixed entries stacked 15 apart, with tops from 0 through 75.
            var itemHeight = 15;
            Legends = new List<Legend>()
            {
                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.SHAPE_PRIMITIVE_BOX_COLOR,
                    Label = Resources.BoxLabelText,
                    LabelVisible = true,
                    LegendTopPosition = 0
                },

                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.SHAPE_PRIMITIVE_CYLINDER_COLOR,
                    Label = Resources.CylinderLabelText,
                    LabelVisible = true,
                    LegendTopPosition = itemHeight
                },

                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.SHAPE_PRIMITIVE_SPHERE_COLOR,
                    Label = Resources.SphereLabelText,
                    LabelVisible = true,
                    LegendTopPosition = itemHeight * 2
                },

                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.SHAPE_PRIMITIVE_TRIMESH_COLOR,
                    Label = Resources.TriMeshLabelText,
                    LabelVisible = true,
                    LegendTopPosition = itemHeight * 3
                },

                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.SHAPE_PRIMITIVE_CONVEXMESH_COLOR,
                    Label = Resources.ConvexLabelText,
                    LabelVisible = true,
                    LegendTopPosition = itemHeight * 4
                },

                new Legend()
                {
                    Color = RenderOverAllObjectsUtils.SHAPE_PRIMITIVE_BAD_SHAPE_COLOR,
                    Label = Resources.IncorrectMeshText,
                    LabelVisible = true,
                    LegendTopPosition = itemHeight * 5
                },
            }; 
            base.OnExecute(command, context, buttonRect);
        }
    }
}
