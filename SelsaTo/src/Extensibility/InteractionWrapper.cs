/*
 * A custom object that represents a drag point attached to a rigid body in the AGX simulation. On
 * creation it stores the point, subscribes to window, application, document and controller events,
 * installs the static pick handler, saves and zeroes gravity, ends playback, attaches the body at
 * the point and damps every enabled body. Transform moves the point, moves the pick attachment and
 * steps the simulation. Each subscribed event calls RemoveFromSimulation, which undoes the setup
 * and queues deletion of the object.
 */
using agxSDK;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;

namespace SelsaTo.Extensibility
{
  public class InteractionWrapper : DynamicsCustomWrapper<InteractionWrapper>
  {
    Point m_point;
    Vector m_gravity;
    /// <summary>
    /// Static, so a simulation holds at most one handler placed by this class; a new wrapper
    /// removes the previous one.
    /// </summary>
    static PickHandler m_pickHandler;

    /// <summary>
    /// Sets a linear and angular damping of 100 on every enabled body so that bodies lose speed
    /// while being dragged.
    /// </summary>
    void enableDamping(Simulation simulation)
    {
      foreach(var rb in simulation.getDynamicsSystem().getEnabledRigidBodies())
      {
        rb.setVelocityDamping(100f);
        rb.setAngularVelocityDamping(100f);
      }
    }

    /// <summary>
    /// Sets both kinds of damping to 0 on every enabled body.
    /// </summary>
    void restoreDamping(Simulation simulation)
    {
      foreach(var rb in simulation.getDynamicsSystem().getEnabledRigidBodies())
      {
        rb.setVelocityDamping(0f);
        rb.setAngularVelocityDamping(0f);
      }
    }

    /// <summary>
    /// Wraps an existing custom object without subscribing to events or touching the simulation.
    /// </summary>
    public InteractionWrapper(CustomObject co) : base(co)
    {
    }

    /// <summary>
    /// Reached only through Create. Event subscriptions are made only when a window is given, and
    /// only that window's SelectionChanged is watched.
    /// </summary>
    InteractionWrapper(Window window, Part part, Point point, RigidBodyWrapper rigidBody) : base(part)
    {
      m_point = point;
      if(window != null)
      {
        window.SelectionChanged += new System.EventHandler<System.EventArgs>(window_SelectionChanged);
        Application.ExitAgreed += Application_ExitAgreed;
        Window.WindowCloseAgreed += new System.EventHandler<SubjectEventArgs<Window>>(Window_WindowCloseAgreed);
        Window.ActiveWindowChanged += new System.EventHandler<System.EventArgs>(Window_ActiveWindowChanged);
        Document.DocumentSaving += new System.EventHandler<SaveDocumentEventArgs>(Document_DocumentSaving);
        Application.SessionChanged += new System.EventHandler<SessionChangedEventArgs>(Application_SessionChanged);
      }
      SimulationController simulationController = StructureUtils.TryGetSimulationController(window);
      if(simulationController != null)
      {
        simulationController.Recording += new System.EventHandler(simulationController_Recording);
        simulationController.BeforeStep += new System.EventHandler(simulationController_BeforeStep);
        simulationController.BeforeJump += new System.EventHandler(simulationController_BeforeJump);

        // Any handler left by an earlier wrapper is removed before it is replaced.
        if(m_pickHandler != null)
        {
          simulationController.Simulation.remove(m_pickHandler);
        }
        m_pickHandler = new PickHandler();

        // in case the bodies are transformed in SpaceClaim
        simulationController.PhysicsSynchronization(false, true, true);

        simulationController.Simulation.add(m_pickHandler);
        // Gravity is saved for RemoveFromSimulation to restore, then set to zero while the body is
        // dragged.
        m_gravity = simulationController.Simulation.getUniformGravity().ToVector();
        simulationController.Simulation.setUniformGravity(new agx.Vec3(0d));

        // Ensure no animations present.
        bool playbackMode = simulationController.PlaybackMode;
        // Playback is ended so the body is attached to live physics; if playback was on before,
        // the simulation is stopped afterwards.
        simulationController.EndPlayback(StructureUtils.LoadActiveDynamicsObjects(), false, true);

        m_pickHandler.attachBody(m_point.ToVector(), simulationController.SimulationData.GetAgxBody(rigidBody.Subject));
        enableDamping(simulationController.Simulation);

        // Restore previous playback mode.
        if(playbackMode)
        {
          simulationController.Stop(false, false);
        }
      }
      CommitWithoutDestroyingUpdateState();
    }

    /// <summary>
    /// Ends the interaction as soon as the selection is anything other than this object alone.
    /// </summary>
    void window_SelectionChanged(object sender, System.EventArgs e)
    {
      if(SpaceClaimUtils.ActiveContext == null || (object)SpaceClaimUtils.ActiveContext.SingleSelection != base.Subject)
      {
        RemoveFromSimulation();
      }
    }

    void Application_ExitAgreed(object sender, System.EventArgs e)
    {
      RemoveFromSimulation();
    }

    void Window_WindowCloseAgreed(object sender, SubjectEventArgs<Window> e)
    {
      RemoveFromSimulation();
    }

    void Window_ActiveWindowChanged(object sender, System.EventArgs e)
    {
      RemoveFromSimulation();
    }

    void Document_DocumentSaving(object sender, SaveDocumentEventArgs e)
    {
      RemoveFromSimulation();
    }

    void Application_SessionChanged(object sender, SessionChangedEventArgs e)
    {
      // This session name marks a switch to the Select tool.
      if(e.Name == "Set Tool: Select")
      {
        RemoveFromSimulation();
      }
    }

    void simulationController_Recording(object sender, System.EventArgs e)
    {
      RemoveFromSimulation();
    }
    void simulationController_BeforeStep(object sender, System.EventArgs e)
    {
      RemoveFromSimulation();
    }

    void simulationController_BeforeJump(object sender, System.EventArgs e)
    {
      RemoveFromSimulation();
    }

    public static InteractionWrapper Create(Window window, Part part, Point point, RigidBodyWrapper rigidBody)
    {
      return new InteractionWrapper(window, part, point, rigidBody);
    }

    /// <summary>
    /// Removes the selection handler from every valid window of the document, which is harmless for
    /// windows that never had it. Gravity is restored only if a pick handler exists, damping is set
    /// to zero, and deletion of the object is queued as a task inside a document unlock. The method
    /// can run more than once, because several events call it.
    /// </summary>
    void RemoveFromSimulation()
    {
      foreach(Window window in Window.GetWindows(base.Subject.Document))
      {
        if(window.IsValid())
        {
          window.SelectionChanged -= new System.EventHandler<System.EventArgs>(window_SelectionChanged);
        }
      }
      Application.ExitAgreed -= new System.EventHandler<System.EventArgs>(Application_ExitAgreed);
      Window.WindowCloseAgreed -= new System.EventHandler<SubjectEventArgs<Window>>(Window_WindowCloseAgreed);
      Window.ActiveWindowChanged -= new System.EventHandler<System.EventArgs>(Window_ActiveWindowChanged);
      Document.DocumentSaving -= new System.EventHandler<SaveDocumentEventArgs>(Document_DocumentSaving);
      Application.SessionChanged -= new System.EventHandler<SessionChangedEventArgs>(Application_SessionChanged);
      SimulationController controller = this.Controller;
      if(controller != null)
      {
        controller.Recording -= new System.EventHandler(simulationController_Recording);
        controller.BeforeStep -= new System.EventHandler(simulationController_BeforeStep);
        controller.BeforeJump -= new System.EventHandler(simulationController_BeforeJump);

        if(m_pickHandler != null)
        {
          controller.Simulation.remove(m_pickHandler);
          controller.Simulation.setUniformGravity(m_gravity.ToAgxVector());
        }
        restoreDamping(controller.Simulation);
        SpaceClaimUtils.AppendTask(new Task(delegate
        {
          using(new ScopeDocumentUnlocker(controller))
          {
            base.Delete();
          }
        }), false);
        controller.StateSynchronization();
      }
    }

    /// <summary>
    /// Applies the matrix to the drag point, commits it, moves the pick attachment and steps the
    /// simulation once; synchronization runs only on the final transform. For example, a
    /// translation of (0.1,0,0) moves the point (1,2,3) to (1.1,2,3).
    /// </summary>
    public override void Transform(Matrix trans, bool final)
    {
      m_point = trans * m_point;

      CommitWithoutDestroyingUpdateState();

      m_pickHandler.updateAttachment(m_point.ToVector());

      SimulationController controller = this.Controller;
      if(controller != null)
      {
        controller.Step(StructureUtils.LoadActiveDynamicsObjects(), false);
        if(final)
        {
          controller.StateSynchronization();
        }
      }
    }

    /// <summary>
    /// The frame is centered on the drag point with world X and Y axes, and all transformations are
    /// allowed.
    /// </summary>
    public override bool TryGetTransformFrame(out Frame frame, out Transformations transformations)
    {
      frame = Frame.Create(m_point, Direction.DirX, Direction.DirY);
      transformations = Transformations.All;
      return true;
    }
  }
}
