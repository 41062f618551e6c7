/*
 * A toggle command opens a small floating window for coloring granular shapes and keeps a color
 * legend in step with it. The first execute builds a WPF view and a GranularColorViewModel and
 * hosts the view in a Windows Forms form placed under the ribbon button. It shows that form owned
 * by the main window and subscribes to the model's changes. Later executes only refresh the
 * selection and flip the form's visibility. Each model property change rebuilds a 20-step legend
 * from the model's min and max and passes it to the panel capsule, or hides the legend when that
 * capsule says not to show it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using SelsaTo.Extensibility;
using SelsaTo.Gui;
using static SelsaTo.Gui.LegendModel;
using SelsaTo.Utils;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo.GranularColoring
{
    public class SettingsCapsule : TranslationCommandCapsule
    {
        public new const string CommandName = "SelsaTo.GranularColoring.Settings";

        /// <summary>
        /// Created on the first execute and reused afterwards; a non-null value means setup has
        /// already run.
        /// </summary>
        Form m_window;
        GranularColorViewModel m_model;

        public SettingsCapsule()
                 : base(CommandName, () => "Color Granular Shapes", Properties.Resources.StoreImpact32x32,
            () => Properties.Resources.GranularOptionsHint)
        {
        }

        protected override void OnInitialize(Command command)
        {
            base.OnInitialize(command);
        }
        protected override void OnUpdate(Command command)
        {
            _ = Window.ActiveWindow;

            UpdateEnabled();

            // Checked whenever a coloring mode is active, even while disabled; unchecked only when
            // the mode is None and the command is enabled.
            if (GranularColorViewModel.Mode != GranularColorViewModel.GranularColorMode.None)
            {
                command.IsChecked = true;
            }
            else if (command.IsEnabled)
            {
                command.IsChecked = false;

            }
        }

        protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
        {
            if (GranularColorViewModel.Mode != GranularColorViewModel.GranularColorMode.None)
            {
                command.IsChecked = true;
            }
            else if (command.IsEnabled)
            {
                command.IsChecked = false;
            }

            // After the first execute the form is only shown or hidden, and it is focused when
            // shown.
            if (m_window is object)
            {
                m_model.UpdateSelected();
                m_window.Visible = !m_window.Visible;
                if (m_window.Visible)
                {
                    m_window.Focus();
                }
                return;
            }

            GranularColorView view = new();

            m_model = new();
            m_model.UpdateSelected();
            view.DataContext = m_model;

            // The model's Closing event hides the form rather than closing it, so m_window stays
            // usable for the next toggle.
            m_model.Closing += WindowClosing;


            var host = new ElementHost
            {
                Child = view
            };

            // Sized on Loaded, when the view has a presentation source to read the scale from; at
            // a scale of 1.5 the form becomes 330 by 165 pixels, placed under the button.
            view.Loaded += (a, b) =>
            {
                double f = ScaleFactor(view);
                host.Size = new Size((int)(220 * f), (int)(110 * f));
                m_window.Size = host.Size;
                m_window.Location = new Point(buttonRect.Left, buttonRect.Bottom);
            };

            // This is assigned before the form is shown, so the Loaded handler above finds
            // m_window set when it runs.
            m_window = new()
            {
                MaximizeBox = false,
                MinimizeBox = false,
                ControlBox = false,
                FormBorderStyle = FormBorderStyle.FixedSingle,
                ShowInTaskbar = false,
                Location = new Point(buttonRect.Left, buttonRect.Bottom)
            };

            host.Parent = m_window;

            // Shown through the add-in's Windows Forms helper, with the main window as owner.
            AddIn.ExecuteWindowsFormsCode(delegate
            {
                var owner = SpaceClaim.Api.V251.Application.MainWindow;
                m_window.Show(owner);
                m_window.Visible = true;
            });

            m_model.PropertyChanged += Model_PropertyChanged;
            // Called once by hand with null event args so the legend is drawn before any property
            // change.
            Model_PropertyChanged(m_model, null);
        }

        /// <summary>
        /// Static and found by CommandName, so it can refresh enablement without an instance of
        /// this capsule.
        /// </summary>
        public static void UpdateEnabled()
        {
            Command command = Command.GetCommand(CommandName);
            command.IsEnabled = LicenseControl.IsGranularEnabled && Window.ActiveWindow != null && SimulationController.ActiveSimulationOrNull != null && SimulationController.IsCurrentGranularActivated();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not GranularColorViewModel model) return;

            var verticalDist = 6;
            var legendItems = new System.Collections.Generic.List<Legend>();


            var numOfLegendItems = 20;
            for (int i = 0; i < numOfLegendItems; i++)
            {
                // Samples min to max evenly in 19 steps: with MinColor 0 and MaxColor 19, entry i
                // samples value i.
                var color = GranularColorViewModel.ColorMap.getColor(model.MinColor + i * (model.MaxColor - model.MinColor) / (numOfLegendItems - 1));
                // The color components are read in red, green, blue, alpha order, each scaled by
                // 255, and reordered into ARGB.
                var legendEntry = Color.FromArgb((int)(255 * color[3]), (int)(255 * color[0]), (int)(255 * color[1]), (int)(255 * color[2]));
                // The top position shrinks as entries are added: the first sits at 6 * 20 = 120
                // and the last at 6 * 1 = 6, so the minimum is drawn lowest.
                legendItems.Add(new Legend
                {
                    Color = legendEntry,
                    LabelVisible = false,
                    LegendTopPosition = verticalDist * (numOfLegendItems - legendItems.Count)
                });
            }

            var legendBottom = legendItems.Count - 1;

            // Only the two ends carry labels: index 0 is the minimum and index 19 the maximum.
            legendItems[0].LabelVisible = true;
            legendItems[0].Label = $"Min Value ({model.MinColor })";
            legendItems[legendBottom].LabelVisible = true;
            legendItems[legendBottom].Label = $"Max Value ({model.MaxColor})";

            ColorByNssPropertyPanelCapsule colorByNssPropertyPanelCapsule = GranularModificationManager.ColorByNssPropertyPanelCapsule;

            // ShouldShowLegend is a static flag on the panel capsule type, while showing and
            // hiding go through the instance held by GranularModificationManager.
            if (!ColorByNssPropertyPanelCapsule.ShouldShowLegend)
            {
                colorByNssPropertyPanelCapsule.HideLegend();
            } else
            colorByNssPropertyPanelCapsule.ShowLegend(legendItems);
        }

        /// <summary>
        /// M11 of the device transform is the horizontal scale; any failure, such as a visual with
        /// no presentation source yet, falls back to 1.
        /// </summary>
        public double ScaleFactor(System.Windows.Media.Visual visual)
        {
            try
            {
                System.Windows.Media.Matrix transformToDevice = System.Windows.PresentationSource.FromVisual(visual).CompositionTarget.TransformToDevice;
                return transformToDevice.M11;
            }
            catch (System.Exception)
            {
                return 1;
            }
        }

        void WindowClosing(object sender, System.EventArgs e)
        {
            // Null-conditional, so a Closing raised while no form exists does nothing.
            m_window?.Hide();
        }
    }


}
