/*
 * Adds a rigid body to the template library when it is left-clicked. AdjustSelection maps any
 * object inside a design body to the Subject of its component's rigid body, so hovering highlights
 * the whole body. OnMouseDown then creates a template wrapper from that body unless one already
 * exists. While the tool is enabled it turns on rigid-body rendering and colouring, and restores
 * the previous colour mode on disable.
 */
using SelsaTo.Extensibility;
using SelsaTo.Utils.Physics;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251.Modeler;
using System;
using System.Drawing;
using Line = SpaceClaim.Api.V251.Geometry.Line;
using System.Windows.Forms;

namespace SelsaTo.Extensibility
{
	public class TemplateTool : Tool
	{

		public TemplateTool() : base(InteractionMode.Solid)
		{ }
        
		/// <summary>
		/// Colour mode saved in OnEnable and put back when the tool is disabled.
		/// </summary>
		private ColorByType m_lastMode;

		protected override void OnInitialize()
		{
			ResetTool();
			SetupToolGuide();

			// setting the tool statuses to their current internal state								
			Update();
		}

		private void SetupToolGuide()
		{
		}

		private void ResetTool()
		{

		}

		protected override IDocObject AdjustSelection(IDocObject docObject)
		{
			if (StructureUtils.TryGetSimulationController(Window) == null)
			{
				return null;
			}
			
			if (docObject == null)
			{
				return null;
			}

			// Moves up from the picked object to its body, then to the body's component, and
			// offers that component's rigid body in its place.
			var body = docObject.GetAncestor<IDesignBody>();
			if (body != null)
			{
				var dbs = StructureUtils.LoadDynamicsObjects(Controller.Document);
				return SpaceClaimUtils.GetRBFromComponent(body.GetAncestor<IComponent>(), dbs).Subject;
			}
			
			return null;
		}

		protected override bool OnMouseDown(Point cursorPos, Line cursorRay, MouseButtons button)
		{
			if (button != MouseButtons.Left)
			{
				return false;
			}
			
			if (InteractionContext.Preselection != null)
			{
				// Only a custom object under the cursor is acted on, and any other preselection
				// just resets the tool.
				var customObj = InteractionContext.Preselection as ICustomObject;
				if (customObj != null)
				{
					var dos = StructureUtils.LoadDynamicsObjects(Controller.Document);
					var rb = dos.GetBufferedRigidBodyWrapper(customObj);
					// Checks whether the body is already in a template, so a body is not added
					// twice.
					if (!StructureUtils.RigidBodyIsInTemplate(rb, dos))
					{
						SpaceClaimUtils.ExecuteTask(string.Format(SelsaTo.Properties.Resources.CreatedTemplateText, rb.Name), delegate
						{ 
							AddToTemplateCapsule.CreateTemplateWrapperFromBody(rb, dos);
							AddToTemplateCapsule.ToggleTemplateLibraryExpand = true;
						}, false);
					}
					else
					{
						Logger.WarnUser(null, string.Format(SelsaTo.Properties.Resources.TemplateAlreadyExistsErrorMsg, rb != null ? rb.Name : "null"));
					}
				}
				
				ResetTool();
			}
			
			// Returns true for every left click, even with nothing under the cursor.
			return true;
		}

		protected override void OnEnable(bool enable)
		{
			if (enable)
			{
				Controller.RenderRigidBodies = true;
				// The current mode is saved before being replaced with rigid-body colouring.
				m_lastMode = Controller.ColorByType;
				
				Controller.ColorByType = ColorByType.RIGID_BODY;
				InteractionContext.Window.SelectionChanged += Window_SelectionChanged;
				ResetTool();
			}
			else
			{
				Controller.RenderRigidBodies = false;
				Controller.ColorByType = m_lastMode;
				InteractionContext.Window.SelectionChanged -= Window_SelectionChanged;
			}
		}
		
		private void Update()
		{
			StatusText = SelsaTo.Properties.Resources.CreateTemplateSelectionStatusText;
		}

		private void Window_SelectionChanged(object sender, EventArgs e)
		{			
			Update();
		}
		
		/// <summary>
		/// Returns null when the window has no simulation controller; AdjustSelection is the only
		/// member here that checks for this.
		/// </summary>
		private SimulationController Controller
		{
			get
			{
				return StructureUtils.TryGetSimulationController(Window);
			}
		}
	}
}
