/*
 * Turns selected rigid bodies into templates, one new template per body. Update and execution both
 * take the selection's rigid bodies together with those inside selected body groups, and check
 * each against the document's existing templates. A body already in a template is skipped with a
 * user warning. Any successful creation raises the static ToggleTemplateLibraryExpand flag. The
 * item capsule runs the shared AddToTemplateCapsule command held by GranularModificationManager.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Geometry;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;

namespace SelsaTo.Extensibility
{
  /// <summary>
  /// A tool-capsule for creating rigid body templates on spacelaim objects
  /// </summary>
  public class AddToTemplateCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.AddToTemplateCapsule";

    /// <summary>
    /// Static, so the value is shared by every instance and lasts until something assigns
    /// ToggleTemplateLibraryExpand.
    /// </summary>
    static bool m_toggleTemplateLibraryExpand = false;

    public AddToTemplateCapsule()
      : base(CommandName,
              () => { return Resources.AddToTemplateText; },
              Resources.Template16x16,
              () => { return Resources.AddToTemplateHint; })
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnUpdate(Command command)
    {
      Window activeWindow = Window.ActiveWindow;

      SimulationController simulation = SimulationController.ActiveSimulationOrNull;

      base.OnUpdate(command);

      if (activeWindow != null && simulation != null)
      {

        DynamicsObjectsSelection doss = StructureUtils.LoadDynamicsObjectsSelection(activeWindow);
        DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(activeWindow.Document);

        HashSet<RigidBodyWrapper> bodies = doss.RigidBodiesWithRigidBodiesFromBodyGroups;

        // All is true for an empty set, so the Count check below is what keeps an empty selection
        // disabled. Example: three bodies with one already templated gives false here, so the
        // command can be enabled.
        bool allBodiesAreInTemplate = bodies.All(x => StructureUtils.RigidBodyIsInTemplate(x, dos));

        bool bodiesToAdd = bodies.Count > 0 && !allBodiesAreInTemplate && true;
        command.IsEnabled = bodiesToAdd && !activeWindow.Document.IsLocked && LicenseControl.IsGranularEnabled && StructureUtils.IsGranularActivated(simulation.Document);
        // Visibility ignores license and granular activation, so the command can show while
        // disabled.
        command.IsVisible = bodies.Count > 0 && !activeWindow.Document.IsLocked;
      }
      else
      {
        command.IsEnabled = false;
        command.IsChecked = false;
        command.IsVisible = false;
      }
    }
    public static bool CreateTemplateWrapperFromBody(RigidBodyWrapper body, DynamicsObjects dos)
    {
      TemplateWrapper temp = dos.GetTemplateWrapperFromBodyWrapper(body);
      // A body that already has a template is refused; the warning names both the body and the
      // template that holds it.
      if (temp != null)
      {
        Logger.WarnUser(dos.Document, "Could not create Template from body {0}, it already exists in another template '{1}'", body.Name, temp?.Name);
        return false;
      }


      // The new template holds just this body, so selecting three free bodies yields three
      // templates.
      var tw = TemplateWrapper.Create(dos.Document.MainPart);
      tw.AddBodyWrapperToTemplate(body);
      return true;
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect
      )
    {
      Window window = Window.ActiveWindow;
      if (window != null)
      {
        DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(window.Document);
        DynamicsObjectsSelection doss = StructureUtils.LoadDynamicsObjectsSelection(window);
        HashSet<RigidBodyWrapper> bodies = doss.RigidBodiesWithRigidBodiesFromBodyGroups;
        foreach (var body in bodies)
        {
          if (CreateTemplateWrapperFromBody(body, dos))
          {
            // Show and highlight template in Template library
            AddToTemplateCapsule.ToggleTemplateLibraryExpand = true;
          }
        }
      }
    }

    public static bool ToggleTemplateLibraryExpand
    {
      get
      {
        return m_toggleTemplateLibraryExpand;
      }
      set
      {
        m_toggleTemplateLibraryExpand = value;
      }
    }
  }

  /// <summary>
  /// A command-capsule displayed with a fat arrow for AddToTemplate
  /// </summary>
  public class AddToTemplateItemCapsule : AddToItemCapsule<TemplateWrapper>
  {
    public AddToTemplateItemCapsule()
      : base("SelsaTo.AddToTemplateItem")
    {

    }
    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect
      )
    {
      // Runs the shared command on the current selection; nothing about the item this capsule
      // stands for is passed along.
      GranularModificationManager.AddToTemplateCapsule.Command.Execute();
    }
  }

}
