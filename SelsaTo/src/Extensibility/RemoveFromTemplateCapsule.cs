/*
 * Removes selected bodies from the templates that hold them. Update and execution both ask
 * StructureUtils for the selected bodies that belong to a template. Execution then looks up each
 * body's template and removes the body from it. The item capsule runs the shared
 * RemoveFromTemplateCapsule command held by GranularModificationManager.
 */
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using System;
using System.Drawing;
using System.Collections.Generic;
using SelsaTo.Wrappers.V1;
using SelsaTo.Properties;
using System.Linq;

namespace SelsaTo.Extensibility
{
  /// <summary>
  /// A tool-capsule for removing selected bodies from their templates
  /// </summary>
  public class RemoveFromTemplateCapsule : TranslationCommandCapsule
  {
    public const string CommandName = "SelsaTo.RemoveFromTemplateCapsule";

    public RemoveFromTemplateCapsule()
      : base(CommandName,
              () => { return Resources.RemoveFromTemplateText; },
              Resources.DeleteImage,
              () => { return Resources.RemoveFromTemplateHint; })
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
        DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(activeWindow.Document);
        DynamicsObjectsSelection doss = StructureUtils.LoadDynamicsObjectsSelection(activeWindow);

        // Counts the selected bodies that sit in any template; bodies outside templates do not
        // enable the command.
        int templateBodies = StructureUtils.GetTemplateBodiesInSelection(doss, dos).Count();
        bool itemsToRemove = templateBodies > 0;
        // Only enablement follows the selection; this method sets no visibility in either branch,
        // so visibility keeps whatever value it had.
        command.IsEnabled = itemsToRemove && !activeWindow.Document.IsLocked;
      }
      else
      {
        command.IsEnabled = false;
        command.IsChecked = false;
      }
    }
    /// <summary>
    /// Returns true whatever RemoveBody does with the body.
    /// </summary>
    public static bool RemoveObjectFromTemplate(RigidBodyWrapper body, TemplateWrapper wrapper)
    {
      wrapper.RemoveBody(body);
      return true;
    }
    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect)
    {
      Window window = Window.ActiveWindow;
      if (window != null)
      {
        DynamicsObjects dos = StructureUtils.LoadDynamicsObjects(window.Document);
        DynamicsObjectsSelection doss = StructureUtils.LoadDynamicsObjectsSelection(window);

        List<RigidBodyWrapper> templateBodies = StructureUtils.GetTemplateBodiesInSelection(doss, dos);
        foreach (var body in templateBodies)
        {
          // Each body's own template is looked up, so a selection spanning several templates
          // removes from each of them in one run.
          TemplateWrapper temp = dos.GetTemplateWrapperFromBodyWrapper(body);
          RemoveObjectFromTemplate(body, temp);
        }
      }
    }
  }

  /// <summary>
  /// A capsule containing the narrow arrow for removing bodies from templates
  /// </summary>
  public class RemoveFromTemplateItemCapsule : AddToItemCapsule<TemplateWrapper>
  {
    public RemoveFromTemplateItemCapsule()
      : base("SelsaTo.RemoveFromTemplateItem")
    {

    }
    protected override void OnInitialize(Command command)
    {
      base.OnInitialize(command);
    }

    protected override void OnExecute(Command command, ExecutionContext context, Rectangle buttonRect
      )
    {
      // Runs the shared command on the current selection; the template this item stands for is not
      // passed along.
      GranularModificationManager.RemoveFromTemplateCapsule.Command.Execute();
    }
  }
}
