/*
 * A tool for dragging a rigid body in the active simulation. Clicking a face of a rigid body
 * queues a task that creates an InteractionWrapper at the clicked point, makes it the single
 * selection and starts the Transform command, so the drag that follows moves that wrapper. Only
 * faces can be selected, and only while the window has a simulation controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo.Extensibility
{
  public class InteractionTool : Tool
  {
    public InteractionTool()
      : base(InteractionMode.Section, InteractionMode.Sketch, InteractionMode.Solid)
    {

    }

    protected override void OnInitialize()
    {
      List<Type> list = new List<Type>();
      list.Add(typeof(IDesignFace));

      SelectionTypes = list;

      // Brings the simulation in line with the current document before any body is picked.
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      if(simulationController != null)
      {
        simulationController.PhysicsSynchronization(false, true, true);
        simulationController.StateSynchronization();
      }

      Rendering = null;
    }

    /// <summary>
    /// Returns true only when the wrapper task has been queued. The clicked point is captured now,
    /// but the task uses it later.
    /// </summary>
    protected override bool OnClickEvent(System.Drawing.Point cursorPos, Line cursorRay)
    {
      Point? point = Window.ActiveContext.PreselectionPoint;

      if(point.HasValue)
      {
        var dos = StructureUtils.LoadDynamicsObjectsPreselection(Window);

        // The click is ignored if the preselection holds no rigid body.
        var rigidBody = dos.RigidBodiesWithRigidBodiesFromDesignObjects.FirstOrDefault();
        if(rigidBody == null)
        {
          return false;
        }
        SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
        if(simulationController != null)
        {
          SpaceClaimUtils.AppendTask(new Task(delegate
          {
            // The document is unlocked only for the scope of the block, while the wrapper is
            // created and selected.
            using(new ScopeDocumentUnlocker(simulationController))
            {
              Window.ActiveContext.SingleSelection = InteractionWrapper.Create(Window, simulationController.Document.MainPart, point.Value, rigidBody).Subject;
              Command.Execute("Transform");
            }
          }), false);
          return true;
        }
      }
      return false;
    }

    protected override IDocObject AdjustSelection(IDocObject docObject)
    {

      if(StructureUtils.TryGetSimulationController(Window) == null)
      {
        return null;
      }

      var face = docObject as IDesignFace;
      if(face != null)
      {
        return face;
      }

      return null;
    }
  }
}
