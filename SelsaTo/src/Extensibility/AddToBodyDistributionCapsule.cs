/*
 * Drives the commands that put selected templates into a body distribution. The submenu capsule
 * and the main capsule both read the active window's selection on every update. They count
 * templates picked directly plus templates reached through selected template bodies. The item
 * capsule stores the distribution it stands for in the shared AddToDistributionCapsule held by
 * GranularModificationManager and then runs that capsule's command, so SetDistributionToAdd must
 * come before Execute. With no stored distribution, execution creates a new one in the document's
 * main part and adds one body model per gathered template.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System.Drawing;
using System.Collections.Generic;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;
using System.Linq;

namespace SelsaTo.Extensibility
{
  /// <summary>
  /// A capsule to add to submenu for adding to distribution
  /// </summary>
  public class AddToDistributionSubMenuCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.AddToDistributionSubMenu";

    public AddToDistributionSubMenuCapsule()
      : base(CommandName,
              () => { return Resources.AddToDistributionText; },
              null,
              () => { return Resources.AddToDistributionHint; })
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

      // With no active window or simulation the submenu is hidden, disabled and unchecked.
      // Otherwise it shows whenever the document is unlocked and there is anything to add; unlike
      // AddToDistributionCapsule it does not look at the license or granular activation.
      if (activeWindow != null && simulation != null)
      {
        DynamicsObjectsSelection doss = StructureUtils.LoadDynamicsObjectsSelection(activeWindow);
        DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(activeWindow.Document);

        bool templateBodyFound = StructureUtils.GetTemplateBodiesInSelection(doss, dos).Count > 0;
        bool itemsToAdd = doss.Templates.Count > 0 || templateBodyFound;
        command.IsEnabled = itemsToAdd && !activeWindow.Document.IsLocked;
        command.IsVisible = itemsToAdd && !activeWindow.Document.IsLocked;
      }
      else
      {
        command.IsEnabled = false;
        command.IsChecked = false;
        command.IsVisible = false;
      }
    }
  }

  /// <summary>
  /// A tool-capsule for adding the selected templates to a body distribution
  /// </summary>
  public class AddToDistributionCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.AddToDistribution";

    /// <summary>
    /// Target chosen by AddToDistributionItemCapsule; null means a new distribution is created on
    /// execute. It keeps its value until the next SetDistributionToAdd call.
    /// </summary>
    private ICustomObject m_distributionToAddTo = null;

    public AddToDistributionCapsule()
      : base(CommandName,
              () => { return Resources.AddToDistributionText; },
              null,
              () => { return Resources.AddToDistributionHint; })
    {
    }

    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }
    public static HashSet<TemplateWrapper> GatherTemplatesInSelection(DynamicsObjectsSelection doss, DynamicsObjects dos)
    {
      // The HashSet merges duplicates: if template T is selected and a body of T is selected too,
      // T is returned once and so yields a single body model.
      var templates = new HashSet<TemplateWrapper>(doss.Templates);
      // Also get the templates of all bodies in selection
      var templateBodies = StructureUtils.GetTemplateBodiesInSelection(doss, dos).Select(x => dos.GetTemplateWrapperFromBodyWrapper(x));
      templates.UnionWith(templateBodies);
      return templates;
    }

    public void SetDistributionToAdd(ICustomObject distribution)
    {
      m_distributionToAddTo = distribution;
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
        var templates = GatherTemplatesInSelection(doss, dos);
        bool itemsToAdd = templates.Count > 0;
        command.IsEnabled = itemsToAdd && !activeWindow.Document.IsLocked && LicenseControl.IsGranularEnabled && StructureUtils.IsGranularActivated(simulation.Document);
        // Visibility depends only on the license and granular activation, so the command stays
        // shown but greyed out when nothing is selected or the document is locked.
        command.IsVisible = LicenseControl.IsGranularEnabled && StructureUtils.IsGranularActivated(simulation.Document);
      }
      else
      {
        command.IsEnabled = false;
        command.IsChecked = false;
        command.IsVisible = false;
      }
    }
    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect
      )
    {
      Window window = Window.ActiveWindow;
      if (window != null)
      {
        DynamicsObjectsSelection doss = StructureUtils.LoadDynamicsObjectsSelection(window);
        DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(window.Document);
        // A stored distribution is looked up with TryGetWrapper; if that returns null, the dist
        // check below skips the whole addition.
        BodyDistributionWrapper dist = (m_distributionToAddTo != null) ? BodyDistributionWrapper.TryGetWrapper(m_distributionToAddTo, false) : BodyDistributionWrapper.Create(window.Document.MainPart);
        if (dist != null)
        {
          var templates = GatherTemplatesInSelection(doss, dos);
          foreach (var obj in templates)
          {
            // Each template gets a fresh body model in the main part, named after the template.
            var bm = BodyModelWrapper.Create(window.Document.MainPart, obj.Name, obj);
            dist.AddBodyModel(bm);
          }
        }
      }
    }
  }

  /// <summary>
  /// A capsule containing the narrow arrow for adding to a body distribution
  /// </summary>
  public class AddToDistributionItemCapsule : AddToItemCapsule<BodyDistributionWrapper>
  {
    public AddToDistributionItemCapsule()
      : base("SelsaTo.AddToDistributionItem")
    {

    }
    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect
      )
    {
      // A null Identifier passes null, which makes the shared capsule create a new distribution
      // instead of adding to an existing one.
      GranularModificationManager.AddToDistributionCapsule.SetDistributionToAdd(Identifier != null ? Identifier.Subject : null);
      GranularModificationManager.AddToDistributionCapsule.Command.Execute();
    }
  }
}
