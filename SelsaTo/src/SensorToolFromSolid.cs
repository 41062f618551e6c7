/*
 * Interactive tool that turns a clicked closed solid into a sensor. Selection is limited to faces
 * and bodies inside a component. AdjustSelection promotes a face to its parent body only when that
 * body's master shape is a closed Body. A left click on a preselected body passes it to
 * SensorUtils.AddSensorToDesignSolid and then resets the tool's selection state and status text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
  public class SensorToolFromSolid : Tool
  {
    public SensorToolFromSolid() : base(InteractionMode.Solid) { }

    protected override void OnInitialize()
    {
      ResetTool();
    }

    protected override void OnEnable(bool enable)
    {
    }

    private void SetupToolGuide()
    {
    }

    private void ResetTool()
    {
      List<Type> selectionTypes = new List<Type>();
      selectionTypes.Add(typeof(IDesignFace));
      selectionTypes.Add(typeof(IDesignBody));

      SelectionTypes = selectionTypes;
      Window.ActiveContext.SecondarySelection = new IDocObject[] { };
      StatusText = Properties.Resources.SensorToolStatusText;
    }



    protected override IDocObject AdjustSelection(IDocObject docObject)
    {
      // Objects with no Component ancestor cannot be picked.
      if (docObject.GetAncestor<Component>() == null)
      {
        return null;
      }

      IDesignFace face = docObject as IDesignFace;
      if (face != null)
      {
        IDesignBody body = face.Parent;
        var shape = body.Master.Shape;
        if (shape == null)
          return null;
        Body reShape = shape as Body;
        if (reShape == null)
          return null;

        if (!reShape.IsClosed)
          return null;

        return body;

      }
      // Bodies and other objects pass through unchanged; the closed-shape check applies only to
      // faces.
      return docObject;
    }



    protected override bool OnMouseDown(System.Drawing.Point cursorPos, Line cursorRay, MouseButtons button)
    {
      // Other buttons return false. A left click returns true even when nothing is preselected.
      if (button != MouseButtons.Left)
        return false;

      var designBody = InteractionContext.Preselection as IDesignBody;
      if (designBody != null)
      {
        SensorUtils.AddSensorToDesignSolid(designBody.ToDesignBodyMesh());
        ResetTool();
      }

      return true;
    }
  }
}
