/*
 * Lets the user choose how rigid bodies are colored and the scalar range for that coloring,
 * keeping every setting on the simulation wrapper of the active SpaceClaim window rather than in
 * instance fields. A chosen display string is mapped to a mode by ToMode. Mode, min and max
 * changes are written inside named SpaceClaim tasks, and each such write also clears the shared
 * static color map. The next ColorMap read then builds a fresh JET map from the stored range.
 * UpdateSelected reads the static Mode back and re-selects the matching entry, so Items must keep
 * its order.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using agx;
using agxModel;
using agxOSG;
using agxSDK;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using Window = SpaceClaim.Api.V251.Window;

namespace SelsaTo.Gui
{
    public class GranularColorViewModel : ViewModelBase
    {
	    private ICommand m_okCommand;
	    private ObservableCollection<string> items;
	    /// <summary>
	    /// Shared by all instances; cleared whenever mode, min or max actually changes, so ColorMap
	    /// rebuilds lazily on its next read.
	    /// </summary>
	    private static ScalarColorMapRef m_scalarColorMap = null;
	    private string m_selected;

	    public GranularColorViewModel()
	    {
		    // Null when there is no active window or simulation; the constructor then falls back
		    // to None, 0 and 1.
		    var simulationWrapper = Window.ActiveWindow?.TryGetSimulationController()?.Document?.LoadSimulationWrapper();

		    Items = new ObservableCollection<string>
		    {
			    "None",
			    "Velocity",
			    "Max Impact Energy",
			    "Custom"
		    };

		    // Maps the stored integer mode to its display string; a stored integer that is not one
		    // of the four keys makes the lookup below throw KeyNotFoundException.
		    var dict = new System.Collections.Generic.Dictionary<int, string>
		    {
			    { (int)GranularColorMode.None, "None" },
			    { (int)GranularColorMode.Velocity, "Velocity" },
			    { (int)GranularColorMode.MaxImpactEnergy, "Max Impact Energy" },
			    { (int)GranularColorMode.Custom, "Custom" }
		    };

		    // Goes through the setter, which maps the string back through ToMode and may warn the
		    // user, but skips the write because the mode already matches the wrapper.
		    SelectedItem = dict[simulationWrapper?.GranularColoringMode ?? (int)GranularColorMode.None];

		    // The setters compare against the wrapper's own values, so these assignments start no
		    // task and only raise change notifications.
		    MinColor = simulationWrapper?.MinColor ?? 0.0;
		    MaxColor = simulationWrapper?.MaxColor ?? 1.0;
	    }

	    public void UpdateSelected()
	    {
		    // Mode yields None when there is no wrapper or the stored value is undefined, so the
		    // default branch covers those cases.
		    switch (Mode)
		    {
			    case GranularColorMode.Custom:
				    // These indices assume Items keeps the order None, Velocity, Max Impact
				    // Energy, Custom.
				    SelectedItem = Items[3];
				    break;
			    case GranularColorMode.Velocity:
				    SelectedItem = Items[1];
				    break;
			    case GranularColorMode.MaxImpactEnergy:
				    SelectedItem = Items[2];
				    break;
			    default:
				    SelectedItem = Items[0];
				    break;
		    }
	    }

	    #region public propertied for GranularColorViewModel

	    public ObservableCollection<string> Items
	    {
		    get
		    {
			    return items;
		    }

		    set
		    {
			    if (items != value)
			    {
				    items = value;
				    OnPropertyChanged("Items");
			    }
		    }
	    }

	    public ICommand Ok
	    {
		    get
		    {
			    // Created on first access and reused afterwards; the command can always execute.
			    return m_okCommand ?? (m_okCommand = new RelayCommand(
				        obj =>
				        {
					        OkButton();
				        },
				        obj =>
				        {
					        return true;
				        }));
		    }
	    }

	    public string SelectedItem
	    {
		    get
		    {
			    return m_selected;
		    }

		    set
		    {
			    m_selected = value;
			    // ToMode can log a user warning as a side effect, even when the mode does not
			    // change.
			    var mode = ToMode(m_selected);
			    var simulationController = Window.ActiveWindow?.TryGetSimulationController();
			    var simulationWrapper = simulationController?.Document?.LoadSimulationWrapper();

			    // Only a real mode change clears the template graphics and then stores the new
			    // mode inside a task that also drops the cached color map.
			    if (simulationWrapper != null && simulationWrapper.GranularColoringMode != (int)mode)
			    {
				    simulationController.SimulationData.TemplateData.ClearTemplateGraphics();
				    SpaceClaimUtils.ExecuteTask("Undo Granular Coloring", new Task(delegate
				    {
					    // Force a new creation of the color map to reflect selected mode, if it has changed
					    m_scalarColorMap = null;
						simulationWrapper.GranularColoringMode = (int)mode;
				    }));
			    }

			    // Raised whether or not a write happened, because MinMaxEditable and ToolTip
			    // depend on the mode.
			    OnPropertyChanged("SelectedItem");
			    OnPropertyChanged("MinMaxEditable");
			    OnPropertyChanged("ToolTip");
		    }
	    }

	    public static GranularColorMode Mode
	    {
		    get
		    {
			    var simulationWrapper = Window.ActiveWindow?.TryGetSimulationController()?.Document?.LoadSimulationWrapper();

			    // IsDefined accepts only the four enum values, so a stored 7 reads as None.
			    if(simulationWrapper != null && Enum.IsDefined(typeof(GranularColorMode), simulationWrapper.GranularColoringMode))
			    {
				    return (GranularColorMode) simulationWrapper.GranularColoringMode;
			    }

				return GranularColorMode.None;
		    }
	    }

	    public static ScalarColorMap ColorMap
	    {
		    get
		    {
			    // Rebuilt when cleared by a setting change or when the held reference is no longer
			    // valid.
			    if (m_scalarColorMap == null || !m_scalarColorMap.isValid())
			    {
				    var simulationWrapper = Window.ActiveWindow?.TryGetSimulationController()?.Document?.LoadSimulationWrapper();
				    if (simulationWrapper != null)
				    {
					    // JET preset spanning the stored range, e.g. 0 to 1 with the constructor
					    // defaults.
					    m_scalarColorMap = new ScalarColorMapRef(
						    new ScalarColorMap(ScalarColorMap.ColorRangePreset.JET, simulationWrapper.MinColor,
							    simulationWrapper.MaxColor));
				    }
			    }

			    return m_scalarColorMap.get();
		    }
	    }

	    #endregion

	    public GranularColorMode ToMode(string selectedItem)
	    {
		    var simulationWrapper = Window.ActiveWindow?.TryGetSimulationController()?.Document?.LoadSimulationWrapper();

			switch (selectedItem)
		    {
				case "Max Impact Energy":
					{
						// Warns when the simulation has no contact measurement listener, but still
						// returns the mode.
						if(simulationWrapper != null && agxModel.ContactMeasurement.getListener(simulationWrapper.Controller.Simulation) == null)
						{
							Logger.WarnUser(SimulationController.ActiveSimulationOrNull, Resources.ContactMeasurementMaxImpactWarning);
						}
						return GranularColorMode.MaxImpactEnergy;
					}
				case "Velocity":
				{
					return GranularColorMode.Velocity;
				}
			    case "Custom":
				{
					// Warns when no rigid body color state exists, but still returns Custom.
					if (simulationWrapper != null && agxSDK.RigidBodyColorState.find(simulationWrapper.Controller.Simulation) == null)
					{
						Logger.WarnUser(SimulationController.ActiveSimulationOrNull, "RigidBody Color State Not Found");
					}
					return GranularColorMode.Custom;
				}
			    case "None":
				{
					return GranularColorMode.None;
				}
			    // Any other string, including null, maps to None.
			    default:
			    {
				    return GranularColorMode.None;
			    }
		    }
	    }

	    public double MinColor
	    {
		    get
		    {
				var simulationWrapper = Window.ActiveWindow?.TryGetSimulationController()?.Document?.LoadSimulationWrapper();

				// Reports 0 when no simulation is active.
				if(simulationWrapper == null)
					return 0;

			    return simulationWrapper.MinColor;
		    }
		    set
		    {
				var simulationController = Window.ActiveWindow?.TryGetSimulationController();
				var simulationWrapper = simulationController?.Document?.LoadSimulationWrapper();

				// Exact comparison: only a differing value starts a task and invalidates the color
				// map.
				if (simulationWrapper != null && simulationWrapper.MinColor != value)
				{
					SpaceClaimUtils.ExecuteTask("Change Granular Coloring Min Value", new Task(delegate
				    {
					    // Force a new creation of the color map to reflect updated setting, if it has changed
					    m_scalarColorMap = null;

						simulationWrapper.MinColor = value;
					}));
			    }

			    // Raised even when nothing was written, so the view re-reads the wrapper's value.
			    OnPropertyChanged("MinColor");
		    }
	    }
	    public double MaxColor
	    {
		    get
		    {
				var simulationWrapper = Window.ActiveWindow?.TryGetSimulationController()?.Document?.LoadSimulationWrapper();

				if(simulationWrapper == null)
					return 0;

				return simulationWrapper.MaxColor;
			}
		    set
		    {
				var simulationController = Window.ActiveWindow?.TryGetSimulationController();
				var simulationWrapper = simulationController?.Document?.LoadSimulationWrapper();

				// Exact comparison: only a differing value starts a task and invalidates the color
				// map.
				if(simulationWrapper != null && simulationWrapper.MaxColor != value)
				{
					SpaceClaimUtils.ExecuteTask("Change Granular Coloring Max Value", new Task(delegate
				    {
					    // Force a new creation of the color map to reflect updated setting, if it has changed
					    m_scalarColorMap = null;

						simulationWrapper.MaxColor = value;
				    }));
			    }

			    OnPropertyChanged("SelectedItem");
		    }
	    }

	    public bool MinMaxEditable
	    {
		    get
		    {
				var simulationWrapper = Window.ActiveWindow?.TryGetSimulationController()?.Document?.LoadSimulationWrapper();

				if(simulationWrapper == null)
					return false;

				// Only Velocity and Max Impact Energy use the min and max range.
				return simulationWrapper.GranularColoringMode == (int)GranularColorMode.MaxImpactEnergy || simulationWrapper.GranularColoringMode == (int)GranularColorMode.Velocity;
		    }
	    }

	    public string ToolTip
	    {
		    get
		    {
				var simulationWrapper = Window.ActiveWindow?.TryGetSimulationController()?.Document?.LoadSimulationWrapper();
				// Empty text when no simulation is active; undefined stored integers also fall
				// through to empty.
				if (simulationWrapper == null)
				    return "";
				switch ((GranularColorMode)simulationWrapper.GranularColoringMode)
				{
					case GranularColorMode.MaxImpactEnergy:
						return
						    "Emitted rigid bodies are colored based on the maximum impact energy they attain during the simulation.\n\n" +
						    "The color range is defined by the Min/Max impact energy values in Joules.";
					case GranularColorMode.Velocity:
						return
							"Emitted rigid bodies are colored based on their velocity.\n\n" +
							"The color range is defined by the Min/Max velocity values.";
					case GranularColorMode.Custom:
						return
							"Rigid body coloring is controlled via Python scripting.\n\n" +
						    "Use:\n" +
						    "  rb.setColor(v1.Vec4(255, 0, 0, 255))\n" +
						    "to assign a color to a rigid body. Both emitted and regular rigid bodies can change color " +
						    "dynamically during the simulation.\n\n" +
						    "Min/Max scalar values may be defined with:\n" +
						    "  simulation.getScalarColorMap().setMinScalar(value)\n" +
						    "  simulation.getScalarColorMap().setMaxScalar(value)\n\n" +
						    "Colors may be retrieved from the scalar map with:\n" +
						    "  color = simulation.getScalarColorMap().getColor(scalar)\n\n" +
						    "The returned color can then be assigned using rb.setColor(color).";
					case GranularColorMode.None:
						return "No rigid body coloring is enabled.";
					default:
						return "";
				}
		    }
	    }

	    private void OkButton()
	    {
		    Close();
	    }

	    /// <summary>
	    /// These integers are the values stored in the wrapper's GranularColoringMode and must stay
	    /// in step with the lookup table and Items indices.
	    /// </summary>
	    public enum GranularColorMode
	    {
		    None = 0,
		    Velocity = 1,
		    MaxImpactEnergy = 2,
		    Custom = 3
	    }
    }
}
