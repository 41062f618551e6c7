/*
 * A two-step tool that sets the initial velocity axis of rigid bodies. In the first step the user
 * picks a rigid body, either by clicking a face of a body whose component maps to a sub rigid body
 * or by selecting rigid bodies directly. In the second step the user picks a straight edge, a
 * datum axis, a straight curve or a cylindrical face, and its direction is written to each picked
 * body. The static Linear flag is shared by every instance and chooses whether the linear or the
 * angular axis is written; setting it raises LinearChanged so enabled tools refresh their prompt.
 * The Step property sets which object types can be selected and the status text, and
 * AdjustSelection filters the preselection to match.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Display;
using SpaceClaim.Api.V251.Geometry;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility
{
  /// <summary>
  /// Tool for setting initial velocities of rigid bodies.
  /// </summary>
  class InitialVelocityTool : SpaceClaim.Api.V251.Tool
  {
    /// <summary>
    /// The two stages of the tool; the Step setter maps each one to its own selection types and
    /// status prompt.
    /// </summary>
    enum SelectionStep
    {
      SELECT_BASE,
      SELECT_AXIS,
    }

    /// <summary>
    /// Static, so the linear/angular choice outlives each tool instance and is shared by all of
    /// them; true writes InitialVelocityAxis, false writes InitialAngularVelocityAxis.
    /// </summary>
    static bool m_linear = true;

    /// <summary>
    /// Master custom objects of the rigid bodies that will receive the axis; null until a base is
    /// chosen, and replaced rather than appended to on each new base choice.
    /// </summary>
    List<ICustomObject> m_selected;

    SelectionStep m_step;

    /// <summary>
    /// Used to map components to sub rigid bodies and sub rigid bodies to their rigid body
    /// wrappers.
    /// </summary>
    DynamicsObjects m_dos;

    /// <summary>
    /// Raised by the Linear setter with a null sender.
    /// </summary>
    public static event EventHandler LinearChanged;

    public InitialVelocityTool(DynamicsObjects dos)
      : base(InteractionMode.Solid)
    {
      m_dos = dos;
    }
    /// <summary>
    /// Clears the picked bodies and the rendering and returns to the base step; the Step setter
    /// also resets the selection types and status text.
    /// </summary>
    void ResetTool()
    {
      m_selected = null;
      Rendering = null;
      Step = SelectionStep.SELECT_BASE;
    }

    protected override void OnInitialize()
    {
      SetupToolGuide();
      ResetTool();
      Window.SelectionChanged += new EventHandler<EventArgs>(Window_SelectionChanged);
      // Both handlers are removed when the tool is disabled and attached again when it is enabled.
      LinearChanged += InitialVelocityTool_LinearChanged;
      UpdateRendering();
    }

    /// <summary>
    /// Removing both handlers first and then re-adding them keeps each one attached at most once,
    /// however often the tool is enabled. Because LinearChanged is static, it holds a reference to
    /// this tool while the handler stays attached.
    /// </summary>
    protected override void OnEnable(bool enable)
    {
      Window.SelectionChanged -= Window_SelectionChanged;
      LinearChanged -= InitialVelocityTool_LinearChanged;
      if(enable)
      {
        Window.SelectionChanged += Window_SelectionChanged;
        LinearChanged += InitialVelocityTool_LinearChanged;
      }
    }

    /// <summary>
    /// A mode change only updates the prompt; the step and the picked bodies are kept.
    /// </summary>
    void InitialVelocityTool_LinearChanged(object sender, EventArgs e)
    {
      SetStatusText();
    }

    /// <summary>
    /// Rebuilds the picked list from every rigid body in the active selection. With at least one
    /// body it moves to the axis step; with none the list stays empty and the step is left
    /// unchanged.
    /// </summary>
    void Window_SelectionChanged(object sender, EventArgs e)
    {
      m_selected = new List<ICustomObject>();
      foreach(RigidBodyWrapper rigidBody in StructureUtils.LoadActiveDynamicsObjectsSelection().RigidBodies)
      {
        m_selected.Add(rigidBody.Subject);
      }
      if(m_selected.Count > 0)
      {
        Step = SelectionStep.SELECT_AXIS;
      }
    }

    /// <summary>
    /// Returns false on every path, so the click is never reported as handled.
    /// </summary>
    protected override bool OnMouseDown(System.Drawing.Point cursorPos, Line cursorRay, MouseButtons button)
    {
      switch(Step)
      {
        case SelectionStep.SELECT_BASE:
          {
            // In the base step AdjustSelection turns a face into its parent, so the preselection
            // arrives here as a body.
            IDesignBody body = InteractionContext.Preselection as IDesignBody;
            if(body != null)
            {
              m_selected = new List<ICustomObject>();
              // The object two levels above the body is taken as its component, and the sub rigid
              // body lookup is keyed on that component.
              var component = body.Parent.Parent as IComponent;

              var subRigidBody = m_dos.GetSubRigidBodyFromComponent(component);
              var rigidBody = m_dos.GetRigidBodyWrapperFromSubRigidBody(subRigidBody).Subject;

              m_selected.Add(rigidBody);

              // The window selection is replaced by the rigid body custom object alone.
              ICollection<IDocObject> selection = new List<IDocObject>();
              selection.Add(rigidBody);
              Window.ActiveWindow.ActiveContext.Selection = selection;

              Step = SelectionStep.SELECT_AXIS;
            }
          }
          break;
        case SelectionStep.SELECT_AXIS:
          {
            // Only the left button applies an axis; any other button returns without changing the
            // step.
            if(button.CompareTo(MouseButtons.Left) != 0)
            {
              return false;
            }
            SubRigidBodyWrapper subRigidBody = null;
            var selected = InteractionContext.Preselection;
            IDesignEdge edge = selected as IDesignEdge;
            Direction direction = new Direction();
            if(edge != null)
            {
              Line geom = edge.Shape.Geometry as Line;
              if(geom != null)
              {
                direction = geom.Direction;
                // The sub rigid body comes from the component that owns the picked geometry, not
                // from the body picked in the base step.
                subRigidBody = m_dos.GetSubRigidBodyFromComponent(edge.GetAncestor<IComponent>());
              }
            }
            IDesignAxis axis = selected as IDesignAxis;
            if(axis != null)
            {
              Line geom = axis.Shape.Geometry;
              if(geom != null)
              {
                direction = geom.Direction;
                subRigidBody = m_dos.GetSubRigidBodyFromComponent(axis.Parent.GetAncestor<IComponent>());
              }
            }
            var curve = selected as IDesignCurve;
            if(curve != null)
            {
              Line geom = curve.Shape.Geometry as Line;
              if(geom != null)
              {
                direction = geom.Direction;
                subRigidBody = m_dos.GetSubRigidBodyFromComponent(curve.GetAncestor<IComponent>());
              }
            }
            IDesignFace face = selected as IDesignFace;
            if(face != null)
            {
              // For a cylindrical face the cylinder axis is read from the master shape.
              var geom = face.Master.Shape.GetGeometry<Cylinder>();
              if(geom != null)
              {
                Line axis1 = geom.Axis;
                if(axis1 != null)
                {
                  direction = geom.Axis.Direction;
                  subRigidBody = m_dos.GetSubRigidBodyFromComponent(face.GetAncestor<IComponent>());
                }
              }
            }

            // Rejects geometry whose component is not part of a sub rigid body.
            if(subRigidBody == null)
            {
              return false;
            }

            if(direction.IsZero)
            {
              return false;
            }
            foreach(ICustomObject customObject in m_selected)
            {
              var rigidBody = m_dos.GetBufferedRigidBodyWrapper(customObject.Master);

              // The geometry direction is in its component's local coordinates, and the sub rigid
              // body's placement chain maps it out of them. For example, a direction of (0,0,1)
              // under a chain that rotates 90° about X becomes (0,-1,0).
              Vector dirRigidBody = subRigidBody.PlacementChain * direction.UnitVector;

              if(m_linear)
              {
                // Each body's assignment runs as its own named task.
                SpaceClaimUtils.ExecuteTask("Set Linear Initial Velocity", delegate
                {
                  rigidBody.InitialVelocityAxis = new[] { dirRigidBody.X, dirRigidBody.Y, dirRigidBody.Z };
                }, false);
              }
              else
              {
                SpaceClaimUtils.ExecuteTask("Set Angular Initial Velocity", delegate
                {
                  rigidBody.InitialAngularVelocityAxis = new[] { dirRigidBody.X, dirRigidBody.Y, dirRigidBody.Z };
                }, false);
              }
              // Redraws the body so that the new axis is shown.
              rigidBody.UpdateRendering(m_dos, false);
            }
            // Returns to the base step but keeps m_selected until a new base is chosen.
            Step = SelectionStep.SELECT_BASE;
          }
          break;
      }
      return false;
    }

    /// <summary>
    /// Returns null, so nothing can be selected, when the window has no simulation controller. In
    /// the base step, a face that belongs to a rigid body component is turned into its parent body.
    /// In the axis step the accepted objects match the checks in OnMouseDown: straight edges, axes
    /// with geometry, straight curves and cylindrical faces.
    /// </summary>
    protected override IDocObject AdjustSelection(IDocObject docObject)
    {
      if(StructureUtils.TryGetSimulationController(Window) == null)
      {
        return null;
      }

      switch(Step)
      {
        case SelectionStep.SELECT_BASE:
          {
            var face = docObject as IDesignFace;
            if(face != null)
            {
              IComponent occurrence = face.GetAncestor<IComponent>();
              if(m_dos.GetSubRigidBodyFromComponent(occurrence) != null)
              {
                return face.Parent;
              }
            }
          }
          break;
        case SelectionStep.SELECT_AXIS:
          {
            var edge = docObject as IDesignEdge;
            if(edge != null && edge.Shape.Geometry is Line)
            {
              return edge;
            }
            var axis = docObject as IDesignAxis;
            if(axis != null && axis.Shape.Geometry != null)
            {
              return axis;
            }
            var curve = docObject as IDesignCurve;
            if(curve != null && curve.Shape.Geometry is Line)
            {
              return curve;
            }
            var face = docObject as IDesignFace;
            if(face != null)
            {
              Cylinder cylinder = face.Master.Shape.GetGeometry<Cylinder>();
              if(cylinder != null)
              {
                // ReSharper disable once UnusedVariable
                var axis1 = cylinder.Axis;
                return face;
              }
            }
          }
          break;
      }

      return null;
    }

    /// <summary>
    /// Sets the general prompt for the current mode, choosing between linear and angular.
    /// </summary>
    private void Reset()
    {
      if(m_linear)
      {
        StatusText = Resources.InitialVelocityToolText;
      }
      else
      {
        StatusText = Resources.InitialAngularVelocityToolText;
      }
      List<Type> list = new List<Type>();
      list.Add(typeof(IDesignEdge));
      list.Add(typeof(IDesignAxis));
      list.Add(typeof(IDesignFace));
      list.Add(typeof(IDesignCurve));
      list.Add(typeof(ICustomObject));
    }

    /// <summary>
    /// The setter raises LinearChanged even when the value does not change, so every attached tool
    /// refreshes its prompt.
    /// </summary>
    static public bool Linear
    {
      get { return m_linear; }
      set
      {
        m_linear = value;
        if(LinearChanged != null)
        {
          LinearChanged(null, EventArgs.Empty);
        }
      }
    }

    void UpdateRendering()
    {
    }

    /// <summary>
    /// Puts the linear and angular velocity commands on the tool guide so the user can switch mode
    /// while the tool is open.
    /// </summary>
    void SetupToolGuide()
    {
      ToolGuideLayout layout = new ToolGuideLayout();
      ICollection<Command> MoveRotateToolGuideBtns = new List<Command>();
      layout.AddButton(ModificationManager.SetLinearVelocityCapsule.Command);
      layout.AddButton(ModificationManager.SetAngularVelocityCapsule.Command);
      layout.AddButtonGroup(2, MoveRotateToolGuideBtns);
      SetToolGuideLayout(layout);
    }

    /// <summary>
    /// Chooses one of four prompts from the current step and the linear flag.
    /// </summary>
    public void SetStatusText()
    {
      switch(Step)
      {
        case SelectionStep.SELECT_BASE:
          {
            if(m_linear)
            {
              StatusText = Resources.InitialLinearVelocityToolSelectBaseText;
            }
            else
            {
              StatusText = Resources.InitialAngularVelocityToolSelectBaseText;
            }
            break;
          }
        case SelectionStep.SELECT_AXIS:
          {
            if(m_linear)
            {
              StatusText =  Resources.InitialLinearVelocityToolSelectAxisText;
            }
            else
            {
              StatusText = Resources.InitialAngularVelocityToolSelectAxisText;
            }
            break;
          }
      }
    }

    /// <summary>
    /// Every set, even one to the same value, rebuilds the selection types and the prompt. The base
    /// step allows only faces, which AdjustSelection then turns into bodies.
    /// </summary>
    SelectionStep Step
    {
      get { return m_step; }
      set
      {
        m_step = value;

        switch(m_step)
        {
          case SelectionStep.SELECT_BASE:
          {
            var list = new List<Type>();
            list.Add(typeof(IDesignFace));

            SelectionTypes = list;
          }

            break;
          case SelectionStep.SELECT_AXIS:
            {
              var list = new List<Type>();
              list.Add(typeof(IDesignEdge));
              list.Add(typeof(IDesignAxis));
              list.Add(typeof(IDesignFace));
              list.Add(typeof(IDesignCurve));
              list.Add(typeof(ICustomObject));

              SelectionTypes = list;
            }
            break;
        }

        SetStatusText();
      }
    }
  }
}
