/*
 * Adds sensors to the design bodies selected in the active simulation, through a ribbon command.
 * OnUpdate enables the command only when a window and a simulation are active, the selection can
 * become a sensor or emitter, and granular features are licensed and activated. OnExecute passes
 * each selected geometry's body mesh to SensorUtils.AddSensorToDesignSolid, which the sensor tool
 * also calls.
 */
using SelsaTo.Wrappers.V1;
using System;
using SpaceClaim.Api.V251;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Threading;
using Screen = System.Windows.Forms.Screen;
using Role = System.Int32;
using Rectangle = System.Drawing.Rectangle;
using SelsaTo;
using Task = SpaceClaim.Api.V251.Task;

namespace SelsaTo
{
  public class CreateSensorCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.Granular.CreateSensor";

    public CreateSensorCapsule()
      : base(CommandName, () => Properties.Resources.CreateSensorCapsuleText, Properties.Resources.Sensor16x16Image,
             () => Properties.Resources.CreateSensorCapsuleHint, "Sensor")
    {

    }
    protected override void OnInitialize(SpaceClaim.Api.V251.Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(SpaceClaim.Api.V251.Command command)
    {
      base.OnUpdate(command);
      var activeWindow = Window.ActiveWindow;
      var activeSim = SimulationController.ActiveSimulationOrNull;
      if (activeWindow != null && activeSim != null)
      {
        var dynamicsObjects = activeWindow.LoadDynamicsObjectsSelection();
        // All conditions must hold. IsChecked is not touched in this branch; only the else branch
        // resets it.
        command.IsEnabled = activeSim.CanSetAsSensorOrEmitter(dynamicsObjects) &&
                            LicenseControl.IsGranularEnabled && Window.ActiveWindow != null && activeSim != null &&
                            SimulationController.IsCurrentGranularActivated();
      }
      else
      {
        command.IsEnabled = false;
        command.IsChecked = false;
      }
    }

    protected override void OnExecute(SpaceClaim.Api.V251.Command command, ExecutionContext context, Rectangle buttonRect)
    {
      var activeWindow = Window.ActiveWindow;
      var activeSim = SimulationController.ActiveSimulationOrNull;

      if (activeWindow != null && activeSim != null)
      {
        var geoSelection = activeWindow.LoadDynamicsObjectsSelection();
        // Each geometry is handled separately, so a body that is already a sensor or emitter is
        // rejected while the others still get sensors.
        foreach (var geometryWrapper in geoSelection.GeometriesWithGeometriesFromDesignObjects)
        {
          SensorUtils.AddSensorToDesignSolid(geometryWrapper.DesignBodyMesh);
        }
      }
    }
  }


  public static class SensorUtils
  {
    /// <summary>
    /// Returns false with no change when there is no active simulation document. It also returns
    /// false, with a status warning, when the body is already a sensor or an emitter. Otherwise it
    /// returns true after handing the creation to ExecuteTask.
    /// </summary>
    public static bool AddSensorToDesignSolid(DesignBodyMesh desBody)
    {
      if (SimulationController.ActiveSimulationOrNull?.Document != null)
      {
        var dynamicsObjects = SimulationController.ActiveSimulationOrNull.Document.LoadDynamicsObjects();
        if (dynamicsObjects.GetSensorFromDesignBodyMesh(desBody) != null)
        {
          SpaceClaim.Api.V251.Application.ReportStatus(Properties.Resources.InvalidSensorOperationText, StatusMessageType.Warning, null);
          return false;
        }
        if (dynamicsObjects.GetEmitterFromDesignBodyMesh(desBody) != null)
        {
          SpaceClaim.Api.V251.Application.ReportStatus(Properties.Resources.InvalidSensorOperationEmitterText, StatusMessageType.Warning, null);
          return false;
        }

        // Looked up outside the task. Inside the task the sensor is created, named after the body,
        // and this geometry is flagged as a sensor.
        Wrappers.V1.GeometryWrapper geometryWrapper = dynamicsObjects.GetGeometryFromDesignBodyMesh(new DesignBodyKey(desBody));
        SpaceClaimUtils.ExecuteTask(Properties.Resources.CreateSensorTaskText, new Task(() =>
          {
            SensorWrapper.Create(desBody.Document.MainPart, desBody).Name = desBody.Name;
            geometryWrapper.IsSensor = true;
          }), false);
        return true;
      }
      return false;
    }
  }

}
