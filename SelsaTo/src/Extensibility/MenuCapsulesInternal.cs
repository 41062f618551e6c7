/*
 * Ribbon and context-menu commands for a simulation structure. Each is a TranslationCommandCapsule
 * whose OnUpdate sets enabled, visible and checked state from the active window, the active
 * SimulationController and the current DynamicsObjectsSelection, and whose OnExecute acts on
 * wrappers loaded through StructureUtils. Most commands are disabled when there is no active
 * window or simulation, and editing commands also need an unlocked document. Some commands hand
 * work to others through ModificationManager. AddToGroupItemCapsule stores a target group in the
 * shared AddToGroupCapsule before running it, and AddNewOperationCapsule passes its edit form to
 * EditCurrentOperationCapsule. The three motion-control commands share one base and differ only in
 * the constant they apply.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Properties;
using SelsaTo.TimelineControlImp;
using SelsaTo.Wrappers.V1;

namespace SelsaTo.Extensibility {
  /// <summary>
  /// Adds an operation for the attribute selected in the sequence editor to the object that owns
  /// it, at the time last given through CurrentTime, then opens the operation editor on the new
  /// entry.
  /// </summary>
  public class AddNewOperationCapsule : TranslationCommandCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.AddNewOperation";

    /// <summary>
    /// Time at which new operations are inserted; it is written only through the CurrentTime setter
    /// and stays 0 until something sets it.
    /// </summary>
    double m_currentTime;

    public AddNewOperationCapsule() : base(CommandName, () => Resources.AddNewOperationToSequenceEditorText, () => Resources.AddNewOperationToSequenceEditorHint)
    {
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);

      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      command.IsChecked = false;
      // Enabled only while the sequence editor has a selected attribute and a simulation is
      // active; OnExecute checks both again because either can change between update and
      // execution.
      command.IsEnabled = SequenceEditor.GetSequenceEditor().SelectedFieldAttribute != null && simulationController != null;
      command.IsVisible = true;
    }

    protected override void OnExecute(Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
    {
      FieldAttribute selectedFieldAttribute = SequenceEditor.GetSequenceEditor().SelectedFieldAttribute;

      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      if (selectedFieldAttribute != null && simulationController != null)
      {
        // The owning object sits two Parent steps above the attribute, and its Master is the key
        // for every buffered lookup below.
        ICustomObject group = selectedFieldAttribute.Parent.Parent.CustomObject;
        // All four lookups run on the same master, and the if/else chain takes the first non-null
        // one in the order constraint, conveyor belt, emitter, sensor, so at most one wrapper gets
        // the new operation.
        var objects = StructureUtils.LoadDynamicsObjects(simulationController.Document);
        var constraint = objects.GetBufferedConstraintWrapper(group.Master);
        var cableWrapperExists = objects.GetBufferedConveyorBeltWrapper(group.Master);
        var emitterWrapperExists = objects.GetBufferedEmitter(group.Master);
        var sensorWrapperExists = objects.GetBufferedSensor(group.Master);

        if (constraint != null)
        {
          // AddOperation returns the index of the inserted operation, which OperationEdit.Create
          // needs to open the editor on that exact entry.
          int index = constraint.AddOperation(objects, selectedFieldAttribute.AttributeID, m_currentTime);
          UserControl userControl = OperationEdit.Create(constraint.Subject, index);
          ModificationManager.EditCurrentOperationCapsule.UpdateCurrentForm(userControl);
        }
        else if (cableWrapperExists != null)
        {
          var wrapper = cableWrapperExists;        
          int index = cableWrapperExists.AddOperation(objects, selectedFieldAttribute.AttributeID, m_currentTime);
          UserControl userControl = OperationEdit.Create(wrapper.Subject, index);
          ModificationManager.EditCurrentOperationCapsule.UpdateCurrentForm(userControl);
        }
        else if (emitterWrapperExists != null)
        {
          var wrapper = emitterWrapperExists;        
          int index = wrapper.AddOperation(objects, selectedFieldAttribute.AttributeID, m_currentTime);
          UserControl userControl = OperationEdit.Create(wrapper.Subject, index);
          ModificationManager.EditCurrentOperationCapsule.UpdateCurrentForm(userControl);
        }
        else if (sensorWrapperExists != null)
        {
          var wrapper = sensorWrapperExists;
          int index = wrapper.AddOperation(objects, selectedFieldAttribute.AttributeID, m_currentTime);
          UserControl userControl = OperationEdit.Create(wrapper.Subject, index);
          ModificationManager.EditCurrentOperationCapsule.UpdateCurrentForm(userControl);
        }
        // Runs whether or not any wrapper matched, so the sequence editor is rebuilt from the same
        // loaded objects that were just modified.
        SequenceEditor.GetSequenceEditor().SetFromData(simulationController, objects);
      }
    }

    /// <summary>
    /// Write-only; the caller sets the insertion time before the command executes.
    /// </summary>
    public double CurrentTime
    {
      set
      {
        m_currentTime = value;
      }
    }
  }


  /// <summary>
  /// Shows and enables the Add to group entry only when the selection holds body groups or rigid
  /// bodies, including those derived from design objects, and the document is not locked; this
  /// class defines no OnExecute.
  /// </summary>
  public class AddToGroupSubMenuCapsule : TranslationCommandCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.AddToGroupSubMenu";

    public AddToGroupSubMenuCapsule() : base(CommandName, () => Resources.AddToGroupText, null, () => Resources.AddToGroupHint)
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      base.OnUpdate(command);
      if (window != null && simulationController != null)
      {
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        bool enabled =
          (selection.BodyGroups.Count > 0 || selection.RigidBodiesWithRigidBodiesFromDesignObjects.Count > 0);
        command.IsEnabled = enabled && !(window.Document.IsLocked);
        command.IsVisible = enabled && !(window.Document.IsLocked);
      }
      else
      {
        // With no active window or simulation, the entry is hidden as well as disabled and
        // unchecked.
        command.IsEnabled = false;
        command.IsChecked = false;
        command.IsVisible = false;
      }
    }
  }

  /// <summary>
  /// Moves the selected rigid bodies and body groups into a target group: the one given by
  /// SetGroupToAdd, or a new group created under the main part when none was given.
  /// </summary>
  public class AddToGroupCapsule : TranslationCommandCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.AddToGroup";

    /// <summary>
    /// Target set by SetGroupToAdd before the command runs; null means a new group is created. It
    /// keeps its value across executions until SetGroupToAdd is called again.
    /// </summary>
    ICustomObject m_groupToAddTo = null;
    public AddToGroupCapsule() : base(CommandName, () => Resources.AddToGroupText, null, () => Resources.AddToGroupHint)
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    /// <summary>
    /// Must be called before Command.Execute so OnExecute sees the intended target;
    /// AddToGroupItemCapsule does this in that order.
    /// </summary>
    public void SetGroupToAdd(ICustomObject group)
    {
      m_groupToAddTo = group;
    }

    protected override void OnUpdate(Command command)
    {
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      base.OnUpdate(command);
      if (window != null && simulationController != null)
      {
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        bool enabled =
          (selection.BodyGroups.Count > 0 || selection.RigidBodiesWithRigidBodiesFromDesignObjects.Count > 0);
        // Unlike the submenu entry, visibility is left as the base sets it; only the enabled state
        // depends on the selection and the lock.
        command.IsEnabled = enabled && !(window.Document.IsLocked);
      }
      else
      {
        command.IsEnabled = false;
        command.IsChecked = false;
      }
    }

    protected override void OnExecute(Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
    {
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      if (window != null)
      {
        DynamicsObjects objects = StructureUtils.LoadDynamicsObjects(window.Document);
        // When no target was set, the new group is created here, before anything is moved, so it
        // exists by the time it is nested or filled below.
        BodyGroupWrapper group = m_groupToAddTo != null ? BodyGroupWrapper.TryGetWrapper(m_groupToAddTo, false) : BodyGroupWrapper.Create(window.Document.MainPart);
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        var bodies = selection.RigidBodiesWithRigidBodiesFromDesignObjects;
        var groups = selection.BodyGroups;
        // A newly created group is nested in an existing group only when that group directly holds
        // every selected body and group.
        if (m_groupToAddTo == null)
        {
          BodyGroupWrapper parentGroup = null;
          foreach (var existingGroup in objects.BodyGroups)
          {
            // count is how many selected items this existing group already holds directly. For
            // example, with 2 bodies and 1 group selected and all three inside, count is 3, which
            // equals bodies.Count + groups.Count.
            int count = 0;
            var existingBodies = existingGroup.GetRigidBodies();
            var existingGroups = existingGroup.GetGroups();
            foreach (var body in bodies)
            {
              if (existingBodies.Contains(body))
              {
                count++;
              }
            }
            foreach (var subGroup in groups)
            {
              if (existingGroups.Contains(subGroup))
              {
                count++;
              }
            }

            if (count > 0)
            {
              // A partial match stops the search, and parentGroup keeps any full match found
              // earlier or stays null. When it is null, the new group stays at top level.
              if (count != bodies.Count + groups.Count)
              {
                break;
              }
              parentGroup = existingGroup;
            }
          }
          if (parentGroup != null)
          {
            parentGroup.AddGroup(group);
          }
        }

        // Each selected group and body is first removed from its current parent in the structure
        // view, so it ends up only under the target group.
        foreach (var subGroup in groups)
        {
          BodyGroupWrapper subGroupParent = StructureViewWrapper.GetStructureView().GetParentOfCustomObject(subGroup.Subject);
          if (subGroupParent != null)
          {
            subGroupParent.RemoveGroup(subGroup);
          }
          group.AddGroup(subGroup);
        }
        foreach (var body in bodies)
        {
          BodyGroupWrapper bodyParent = StructureViewWrapper.GetStructureView().GetParentOfCustomObject(body.Subject);
          if (bodyParent != null)
          {
            bodyParent.RemoveBody(body);
          }
          group.AddBody(body);
        }
      }
    }
  }

  /// <summary>
  /// Menu item bound to one group through Identifier; running it passes that group to the shared
  /// AddToGroupCapsule.
  /// </summary>
  public class AddToGroupItemCapsule : AddToItemCapsule<BodyGroupWrapper> {

    public AddToGroupItemCapsule() : base("SelsaTo.AddToGroupItem")
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnExecute(Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
    {
      // SetGroupToAdd must come before Execute; a null Identifier passes null, which makes
      // AddToGroupCapsule create a new group.
      ModificationManager.AddToGroupCapsule.SetGroupToAdd(Identifier != null ? Identifier.Subject : null);
      ModificationManager.AddToGroupCapsule.Command.Execute();
    }
  }

  /// <summary>
  /// Motion-control entry whose enabled and visible state both follow CanChangeMotionControl for
  /// the current selection; this class defines no OnExecute.
  /// </summary>
  public class SelectMotionControlCapsule : TranslationCommandCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.SelectMotionControl";

    public SelectMotionControlCapsule() : base(CommandName, () => Resources.MotionControlText, () => Resources.MotionControlHint, "Ribbon MotionControl")
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      if (window != null && simulationController != null)
      {
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        bool enabled = simulationController.CanChangeMotionControl(selection);
        command.IsEnabled = enabled;
        command.IsVisible = enabled;
      }
      else
      {
        command.IsEnabled = false;
        command.IsVisible = false;
        command.IsChecked = false;
      }
    }
  }

  /// <summary>
  /// Base for commands that apply one motion-control type to the selection. Subclasses supply only
  /// the constant through MotionControlType, and all of them pass the same ribbon string as
  /// SelectMotionControlCapsule.
  /// </summary>
  public abstract class ChangeMotionControlCapsule : TranslationCommandCapsule {

    protected abstract int MotionControlType { get; }

    public ChangeMotionControlCapsule(string name, Func<string> text, Image image, Func<string> hint) : base(name, text, image, hint, "Ribbon MotionControl")
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      if (window != null && simulationController != null)
      {
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        command.IsEnabled = simulationController.CanChangeMotionControl(selection);
        // Checked when the selection already has this subclass's motion-control type, so the
        // current type shows as checked.
        command.IsChecked = simulationController.SelectionHasMotionControl(selection, MotionControlType);
        // The disabled hint is set whether or not the command ended up enabled. It names the
        // cause: an unusable selection here, or no active simulation in the else branch.
        command.DisabledHint = Resources.InvalidSelectionNoRigidBodiesDisabledHint;
      }
      else
      {
        command.IsEnabled = false;
        command.IsChecked = false;
        command.DisabledHint = Resources.NoActiveSimulationDisabledHint;
      }
    }

    protected override void OnExecute(Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
    {
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      if (window != null && simulationController != null)
      {
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        // Applies the type to the whole selection in one call; the CanChangeMotionControl gate
        // from OnUpdate is not checked again here.
        simulationController.SetMotionControl(selection, MotionControlType);
      }
    }
  }

  /// <summary>
  /// Supplies the static constant; MakeKinematicsCapsule and MakeDynamicsCapsule differ only in
  /// name, text, image and the constant they return.
  /// </summary>
  public class MakeStaticCapsule : ChangeMotionControlCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.MakeStatic";

    public MakeStaticCapsule() : base(CommandName, () => Resources.MakeStaticText, Resources.RigidBodyStaticImage, () => Resources.MakeStaticHint)
    {
    }

    protected override int MotionControlType
    {
      get
      {
        return RigidBodyWrapper.MOTIONCONTROL_STATIC;
      }
    }
  }

  public class MakeKinematicsCapsule : ChangeMotionControlCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.MakeKinematics";

    public MakeKinematicsCapsule() : base(CommandName, () => Resources.MakeKinematicsText, Resources.RigidBodyKinematicImage, () => Resources.MakeKinematicsHint)
    {
    }

    protected override int MotionControlType
    {
      get
      {
        return RigidBodyWrapper.MOTIONCONTROL_KINEMATICS;
      }
    }
  }

  public class MakeDynamicsCapsule : ChangeMotionControlCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.MakeDynamics";

    public MakeDynamicsCapsule() : base(CommandName, () => Resources.MakeDynamicsText, SelsaTo.Properties.Resources.RigidBody16x16Image, () => Resources.MakeDynamicsHint)
    {
    }

    protected override int MotionControlType
    {
      get
      {
        return RigidBodyWrapper.MOTIONCONTROL_DYNAMICS;
      }
    }
  }

  /// <summary>
  /// When executed, removes all entries from the active simulation's MassPropertiesManager and does
  /// nothing if no simulation is active.
  /// </summary>
  class ClearMeshDataCapsule : TranslationCommandCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.ClearMeshData";

    public ClearMeshDataCapsule() : base(CommandName, () => Resources.ClearMeshDataText, SelsaTo.Properties.Resources.Body16x16Image, () => Resources.ClearMeshDataHint)
    {
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      command.IsEnabled = Window.ActiveWindow != null && SimulationController.IsCurrentActivated();
      Command.IsVisible = false;
      Command.IsEnabled = false;
    }

    protected override void OnExecute(Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
    {
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      if (simulationController != null)
      {
        simulationController.MassPropertiesManager.RemoveAll();
      }
    }
  }

  /// <summary>
  /// Creates a new, empty body group under the main part and, depending on the selection, nests it
  /// inside an existing group; no bodies are moved into it.
  /// </summary>
  public class CreateGroupCapsule : TranslationCommandCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.CreateGroup";

    public CreateGroupCapsule() : base(CommandName, () => Resources.CreateGroupText, SelsaTo.Properties.Resources.RigidBodyGroupImage, () => Resources.CreateGroupHint)
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      if (window != null && simulationController != null)
      {
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        bool valid = false;
        // Enabled only when a single item is selected and that item is either one body group or
        // the simulation itself.
        if (selection.HasSingleSelection)
        {
          if (selection.BodyGroups.Count == 1 || selection.SimulationWrapper != null)
          {
            valid = true;
          }
        }
        command.IsEnabled = window != null && valid && !(window.Document.IsLocked);
      }
      else
      {
        command.IsEnabled = false;
        command.IsChecked = false;
      }
    }

    protected override void OnExecute(Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
    {
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      if (window != null)
      {
        DynamicsObjects objects = StructureUtils.LoadDynamicsObjects(window.Document);
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        // With the simulation selected, the new group stays at top level.
        if (selection.SimulationWrapper != null)
        {
          BodyGroupWrapper.Create(window.Document.MainPart);
          return;
        }
        var bodies = selection.RigidBodies;
        var groups = selection.BodyGroups;
        // Several selected groups give a top-level group, while exactly one selected group
        // receives the new group as a child.
        if (groups.Count > 1)
        {
          BodyGroupWrapper.Create(window.Document.MainPart);
        }
        else if (groups.Count == 1)
        {
          BodyGroupWrapper newSubGroup = BodyGroupWrapper.Create(window.Document.MainPart);
          groups.ElementAt(0).AddGroup(newSubGroup);
        }
        else if (bodies.Count > 0)
        {
          // For selected bodies, the first existing group that directly holds any of them decides
          // the placement. If it holds all of them, the new group is nested there; otherwise, or
          // with no overlap at all, the group stays at top level.
          foreach (var existingGroup in objects.BodyGroups)
          {
            int count = 0;
            var existingBodies = existingGroup.GetRigidBodies();
            foreach (var body in bodies)
            {
              if (existingBodies.Contains(body))
              {
                count++;
              }
            }

            // For example, with 3 selected bodies, a group holding all 3 gives count 3 and nests
            // the new group. A group holding 2 gives count 2 and makes a top-level group without
            // checking later groups.
            if (count > 0)
            {
              if (count == bodies.Count)
              {
                BodyGroupWrapper newSubGroup = BodyGroupWrapper.Create(window.Document.MainPart);
                existingGroup.AddGroup(newSubGroup);
                return;
              }
              else
              {
                BodyGroupWrapper.Create(window.Document.MainPart);
                return;
              }
            }
          }
          BodyGroupWrapper.Create(window.Document.MainPart);
          return;
        }
      }
    }
  }

  /// <summary>
  /// Deletes the selected groups, constraints, python scripts, emitters, sensors and surface
  /// modifiers; in a locked document only the python scripts returned by
  /// StructureUtils.WithReadOnly are deleted.
  /// </summary>
  public class DeleteSelectionCapsule : TranslationCommandCapsule {

    /// <summary>
    /// Gets the name of this command for identification purposes
    /// </summary>
    public const string CommandName = "SelsaTo.DeleteSelection";

    public DeleteSelectionCapsule() : base(CommandName, () => Resources.DeleteText, SelsaTo.Properties.Resources.DeleteImage, () => Resources.DeleteHint)
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      base.OnUpdate(command);
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      if (window != null && simulationController != null)
      {
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        // Only groups, constraints or python scripts enable the command, so emitters, sensors and
        // surface modifiers are deleted only when selected together with one of these.
        bool enabled = selection.BodyGroups.Count > 0
          || selection.Constraints.Count > 0
          || selection.PythonScripts.Count > 0;
        // A locked document still enables the command when WithReadOnly(scripts, true) yields at
        // least one script, which matches the locked branch of OnExecute.
        command.IsEnabled = window != null && enabled && (!window.Document.IsLocked || StructureUtils.WithReadOnly(selection.PythonScripts, true).Count > 0);
      }
      else
      {
        command.IsEnabled = false;
        command.IsChecked = false;
      }
    }

    protected override void OnExecute(Command command, SpaceClaim.Api.V251.ExecutionContext context, Rectangle buttonRect)
    {
      SimulationController simulationController = SimulationController.ActiveSimulationOrNull;
      Window window = SpaceClaim.Api.V251.Window.ActiveWindow;
      if (window != null && simulationController != null)
      {
        DynamicsObjectsSelection selection = StructureUtils.LoadDynamicsObjectsSelection(window);
        if (!window.Document.IsLocked)
        {
          foreach (BodyGroupWrapper bodyGroup in selection.BodyGroups)
          {
            bodyGroup.Delete();
          }
          foreach (ConstraintWrapper constraint in selection.Constraints)
          {
            constraint.Delete();
          }
          foreach (PythonScriptWrapper pythonScript in selection.PythonScripts)
          {
            pythonScript.Delete();
          }
          foreach (EmitterWrapper emitter in selection.Emitters)
          {
            emitter.Delete();
          }
          foreach (SensorWrapper sensor in selection.Sensors)
          {
            sensor.Delete();
          }
          foreach (SurfaceModifierWrapper modifier in selection.SurfaceModifiers)
          {
            modifier.Delete();
          }
        }
        else
        {
          // The deletions run inside a ScopeDocumentUnlocker created from the simulation
          // controller, and that scope ends when the using block disposes it.
          using (new ScopeDocumentUnlocker(simulationController))
          {
            foreach (PythonScriptWrapper pythonScript in StructureUtils.WithReadOnly(selection.PythonScripts, true))
            {
              pythonScript.Delete();
            }
          }
        }
      }
    }
  }
}
