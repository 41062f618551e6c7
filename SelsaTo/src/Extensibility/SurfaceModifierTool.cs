/*
 * Interactive tool that creates a surface modifier on a cylindrical face. Selection is limited to
 * design faces, and AdjustSelection keeps only cylinders. A left click on the preselected face is
 * checked against the loaded DynamicsObjects before the modifier is created inside a task.
 * ResetTool restores the selection types, secondary selection and status text at start and after
 * each handled click.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Wrappers.V1;
using SelsaTo.TimelineControlImp;

namespace SelsaTo.Extensibility {
  internal class SurfaceModifierTool : Tool
  {
    public SurfaceModifierTool() : base(InteractionMode.Solid)
    {
    }

    private void ResetTool()
    {
      List<Type> types = new List<Type>();
      types.Add(typeof(IDesignFace));
      SelectionTypes = types;
      Window.ActiveContext.SecondarySelection = new IDocObject[] { };
      StatusText = Properties.Resources.SurfaceModifierToolStatusText;
    }

    protected override void OnInitialize()
    {
      ResetTool();
    }

    protected override void OnEnable(bool enable)
    {
    }

    protected override bool OnMouseDown(System.Drawing.Point cursorPos, Line cursorRay, MouseButtons button)
    {
      if (button != MouseButtons.Left)
        return false;

      // A preselection that is not a face lets the click pass through, while a face that is not a
      // cylinder with an axis still takes the click but creates nothing.
      bool valid = false;
      IDocObject context = InteractionContext.Preselection;
      IDesignFace face = context as IDesignFace;
      if (face != null)
      {
        Cylinder cylinder = face.Master.Shape.GetGeometry<Cylinder>();
        if (cylinder != null && cylinder.Axis != null)
          valid = true;
      }
      else
        return false;

      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      if (simulationController != null && simulationController.Document != null)
      {
        DynamicsObjects objects = StructureUtils.LoadDynamicsObjects(simulationController.Document);
        if (valid)
        {
          // Warns the user and stops when the body already carries a surface modifier or has no
          // entry in DesignBodyMeshesToGeoms.
          if (objects.GetSurfaceModifiersFromDesignBodyMesh(face.Parent.ToDesignBodyMesh()) != null)
          {
            Logger.WarnUser(objects.Document, Properties.Resources.InvalidSurfaceModifierExistingText);
            return false;
          }
          else if (!objects.DesignBodyMeshesToGeoms.ContainsKey(new DesignBodyKey(face.Parent.ToDesignBodyMesh())))
          {
            Logger.WarnUser(objects.Document, Properties.Resources.InvalidSurfaceModifierNoComponentText);
            return false;
          }
        }
        if (valid)
        {
          DesignBodyMeshFace assignFace = face.ToDesignBodyMeshFace();
          SpaceClaimUtils.ExecuteTask(Properties.Resources.CreateSurfaceModifierTaskText, () =>
          {
            SurfaceModifierWrapper.Create(face.Document.MainPart, assignFace);
          }, false);
        }

        ResetTool();
      }
      
      return true;
    }

    /// <summary>
    /// Returns null for anything other than a face with cylinder geometry, so only such faces can
    /// be selected.
    /// </summary>
    protected override IDocObject AdjustSelection(IDocObject docObject)
    {
      IDesignFace face = docObject as IDesignFace;
      if (face != null)
      {
        Cylinder cylinder = face.Master.Shape.GetGeometry<Cylinder>();
        if (cylinder != null)
        {
          return face;
        }
      }
      return null;
    }
  }
}
