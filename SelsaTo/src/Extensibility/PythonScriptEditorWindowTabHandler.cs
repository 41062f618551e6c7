/*
 * Hosts the Python script editor control as a window tab tied to a simulation. The handler keeps
 * the control it created last and exposes it through Form. It routes error highlights for a given
 * script to that form and notifies the editor capsule when the tab closes.
 */
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SelsaTo.Gui;

namespace SelsaTo.Extensibility
{
	public class PythonScriptEditorWindowTabHandler : DynamicsWindowTabHandler
	{
		/// <summary>
		/// Null until CreateForm runs; replaced with a new control on each later call.
		/// </summary>
		private PythonScriptEditorControl m_scriptEditor;

		public PythonScriptEditorWindowTabHandler() : base(
			"SelsaTo.PythonScriptEditor",
			() => Properties.Resources.ScriptEditorText,
			Properties.Resources.ScriptEditorPythonSmallImage,
			() => Properties.Resources.ScriptEditorHint)
		{
		}

		protected override Control CreateForm(SimulationController simulationController)
		{
			m_scriptEditor = new PythonScriptEditorControl(simulationController);
			return m_scriptEditor;
		}

		protected override void Closed()
		{
			ModificationManager.PythonScriptEditorCapsule.ExternalUpdate();
		}

		public void HighlightErrorLine(ICustomObject script, int errorLine, string errorMessage)
		{
			if (IsTabValid())
			{
				m_scriptEditor.GetScriptEditorForm(script).SetErrorLine(errorLine, errorMessage);
			}
		}

		public PythonScriptEditorControl Form
		{
			get
			{
				return m_scriptEditor;
			}
		}
	}
}
