/*
 * A WinForms control that shows one tab per open Python script, each holding a
 * PythonScriptEditorForm. It also shows two trailing "+" tabs for creating a plain or an analysis
 * script, and a placeholder page when no script is open. m_editorPanes maps each script tab to its
 * editor and drives UpdateDisplayedScripts. That method rebuilds the tab strip, dropping entries
 * whose script, document or simulation controller is no longer valid. Open builds pages through
 * CreateScriptPage and then calls UpdateDisplayedScripts; lookups by script go through GetEditor,
 * which matches on the custom object's Master. A right-click menu closes a script or toggles
 * whether it is enabled, using m_openTab to carry the clicked tab from menu creation to the click
 * handlers.
 */
using SpaceClaim.Api.V251;
using Microsoft.Win32.SafeHandles;
using SelsaTo.Extensibility;
using SelsaTo.Properties;
using SelsaTo.Wrappers.V1;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContextMenu = System.Windows.Forms.ContextMenu;
namespace SelsaTo.Gui
{
	public class PythonScriptEditorControl : Control
	{
		/// <summary>
		/// Keys are the script pages to display; UpdateDisplayedScripts adds any key missing from
		/// the tab control, so registering here is what makes a page appear. Null editors are
		/// tolerated by every loop.
		/// </summary>
		private Dictionary<TabPage, PythonScriptEditorForm> m_editorPanes;

		private TabControl m_tabControl;

		private TabPage m_newTabPage;

		private TabPage m_newAnalysisTabPage;

		private TabPage m_noScriptPage;

		/// <summary>
		/// Tab under the right-click that built the current context menu; the close and toggle
		/// handlers read it, and it is cleared when the menu is disposed.
		/// </summary>
		private TabPage m_openTab;

		/// <summary>
		/// Indexes into the ImageList built in the constructor, in the order the images are added
		/// there; SetScriptImage and the constructor use the matching literal values.
		/// </summary>
		private const int IMAGE_PYTHON_SCRIPT = 0;

		private const int IMAGE_PYTHON_ANALYSIS_SCRIPT = 1;

		private const int IMAGE_PYTHON_DISABLED_SCRIPT = 2;

		private const int IMAGE_PYTHON_ANALYSIS_DISABLED_SCRIPT = 3;

		private const int IMAGE_PYTHON_GRAY_SCRIPT = 4;

		private const int IMAGE_PYTHON_ANALYSIS_GRAY_SCRIPT = 5;

		private const int IMAGE_PYTHON_DISABLED_GRAY_SCRIPT = 6;

		private const int IMAGE_PYTHON_ANALYSIS_DISABLED_GRAY_SCRIPT = 7;

		public PythonScriptEditorControl(SimulationController simulationController)
		{
			base.Size = new Size(600, 600);
			m_editorPanes = new Dictionary<TabPage, PythonScriptEditorForm>();
			m_newTabPage = new TabPage();
			m_newTabPage.Text = "+";
			m_newTabPage.BorderStyle = BorderStyle.Fixed3D;
			// Both "+" tabs read "+", so they are told apart by icon (0 for plain, 1 for analysis)
			// and tooltip.
			m_newTabPage.ImageIndex = 0;
			m_newTabPage.ToolTipText = Resources.CreateScriptHint;
			m_newAnalysisTabPage = new TabPage();
			m_newAnalysisTabPage.Text = "+";
			m_newAnalysisTabPage.BorderStyle = BorderStyle.FixedSingle;
			m_newAnalysisTabPage.ImageIndex = 1;
			m_newAnalysisTabPage.ToolTipText = Resources.CreateAnalysisScriptHint;
			m_noScriptPage = CreateNoScriptPage();
			m_tabControl = new TabControl();
			m_tabControl.Controls.Add(m_newTabPage);
			m_tabControl.Controls.Add(m_newAnalysisTabPage);
			m_tabControl.Selecting += m_tabControl_Selecting;
			m_tabControl.MouseDown += m_tabControl_MouseDown;
			m_tabControl.Dock = DockStyle.Fill;
			m_tabControl.ShowToolTips = true;
			// Script tab names carry the main part name only while more than one document is open,
			// so every open, close and save refreshes them.
			Document.DocumentOpened += delegate
			{
				ScriptNameChanged();
			};
			Document.DocumentClosed += delegate
			{
				// Null keeps the current selection where possible while pruning tabs whose
				// document has closed.
				UpdateDisplayedScripts(null);
				ScriptNameChanged();
			};
			Document.DocumentSaved += delegate
			{
				ScriptNameChanged();
			};
			ImageList imageList = new ImageList();
			imageList.Images.Add(Resources.ScriptEditorPythonSmallImage);
			imageList.Images.Add(Resources.ScriptEditorPythonAnalysisSmallImage);
			imageList.Images.Add(Resources.ScriptEditorPythonDisabledSmallImage);
			imageList.Images.Add(Resources.ScriptEditorPythonAnalysisDisabledSmallImage);
			imageList.Images.Add(Resources.ScriptEditorPythonGraySmallImage);
			imageList.Images.Add(Resources.ScriptEditorPythonAnalysisGraySmallImage);
			imageList.Images.Add(Resources.ScriptEditorPythonDisabledGraySmallImage);
			imageList.Images.Add(Resources.ScriptEditorPythonAnalysisDisabledGraySmallImage);
			m_tabControl.ImageList = imageList;
			Controls.Add(m_tabControl);
		}

		public void SetScriptPageName(TabPage tabPage, PythonScriptWrapper script)
		{
			// Example: script "Setup" in a document whose main part is "Bracket", with two
			// documents open, gives "Setup (Bracket)"; with one document it stays "Setup".
			Document document = ((DocObject)script.Subject).Document;
			string text = "";
			if (SpaceClaimUtils.IsValid(document) && document.MainPart != null && ModificationManager.GetAllDocuments().Count > 1)
			{
				text = " (" + document.MainPart.DisplayName + ")";
			}
			tabPage.Text = script.Name + text;
		}

		public void ScriptNameChanged()
		{
			foreach (KeyValuePair<TabPage, PythonScriptEditorForm> editorPane in m_editorPanes)
			{
				if (editorPane.Value != null)
				{
					// Editors whose custom object yields no PythonScriptWrapper keep their current
					// name.
					PythonScriptWrapper pythonScriptWrapper = DynamicsCustomWrapper<PythonScriptWrapper>.TryGetWrapper(editorPane.Value.CustomObject);
					if (pythonScriptWrapper != null)
					{
						SetScriptPageName(editorPane.Key, pythonScriptWrapper);
					}
				}
			}
		}

		/// <summary>
		/// Returns false for a null script and also when the script already had a tab, which is
		/// then just selected. Scrolling happens after Open so the editor form exists.
		/// </summary>
		public bool Open(PythonScriptWrapper script, int? scrollToLine = null)
		{
			if (script == null)
			{
				return false;
			}
			List<PythonScriptWrapper> list = new List<PythonScriptWrapper>();
			list.Add(script);
			bool result = Open(list);
			if (scrollToLine.HasValue)
			{
				PythonScriptEditorForm scriptEditorForm = GetScriptEditorForm(((CustomWrapper)script).Subject);
				if (scriptEditorForm != null)
				{
					scriptEditorForm.ScrollToLine(scrollToLine.Value);
				}
			}
			return result;
		}

		private TabPage CreateScriptPage(PythonScriptWrapper script)
		{
			PythonScriptEditorForm pythonScriptEditorForm = new PythonScriptEditorForm(script);
			TabPage tabPage = new TabPage();
			SetScriptPageName(tabPage, script);
			tabPage.Controls.Add(pythonScriptEditorForm);
			// Registering before SetScriptImage is required because SetScriptImage finds the page
			// through m_editorPanes. The page is not yet on the tab control;
			// UpdateDisplayedScripts adds it.
			m_editorPanes.Add(tabPage, pythonScriptEditorForm);
			SetScriptImage(script);
			return tabPage;
		}

		public void SetScriptImage(PythonScriptWrapper pythonScriptWrapper)
		{
			// Scripting on selects icons 0–3, off selects gray 4–7; within each group Enable false
			// adds 2 and ReadOnly adds 1. Example: scripting off, enabled, read-only gives 4 + 0 +
			// 1 = 5.
			TabPage tabPage = GetTabPage(pythonScriptWrapper);
			if (tabPage != null && pythonScriptWrapper != null)
			{
				if (pythonScriptWrapper.Controller.IsScriptingEnabled)
				{
					if (pythonScriptWrapper.Enable)
					{
						if (pythonScriptWrapper.ReadOnly)
						{
							tabPage.ImageIndex = 1;
						}
						else
						{
							tabPage.ImageIndex = 0;
						}
					}
					else if (pythonScriptWrapper.ReadOnly)
					{
						tabPage.ImageIndex = 3;
					}
					else
					{
						tabPage.ImageIndex = 2;
					}
				}
				else if (pythonScriptWrapper.Enable)
				{
					if (pythonScriptWrapper.ReadOnly)
					{
						tabPage.ImageIndex = 5;
					}
					else
					{
						tabPage.ImageIndex = 4;
					}
				}
				else if (pythonScriptWrapper.ReadOnly)
				{
					tabPage.ImageIndex = 7;
				}
				else
				{
					tabPage.ImageIndex = 6;
				}
			}
		}

		private TabPage CreateNoScriptPage()
		{
			return new TabPage
			{
				Text = Resources.NoPythonScriptOpenText
			};
		}

		/// <summary>
		/// Linear search returning the first pane whose custom object's Master equals subject, or
		/// null.
		/// </summary>
		private KeyValuePair<TabPage, PythonScriptEditorForm>? GetEditor(CustomObject subject)
		{
			foreach (KeyValuePair<TabPage, PythonScriptEditorForm> editorPane in m_editorPanes)
			{
				if (editorPane.Value != null && editorPane.Value.CustomObject.Master == subject)
				{
					return editorPane;
				}
			}
			return null;
		}

		public TabPage GetTabPage(CustomObject subject)
		{
			KeyValuePair<TabPage, PythonScriptEditorForm>? editor = GetEditor(subject);
			if (!editor.HasValue)
			{
				return null;
			}
			return editor.Value.Key;
		}

		public TabPage GetTabPage(ICustomObject subject)
		{
			return GetTabPage((subject != null) ? subject.Master : null);
		}

		public TabPage GetTabPage(PythonScriptWrapper script)
		{
			return GetTabPage((script != null) ? ((CustomWrapper)script).Subject : null);
		}

		public PythonScriptEditorForm GetScriptEditorForm(CustomObject subject)
		{
			KeyValuePair<TabPage, PythonScriptEditorForm>? editor = GetEditor(subject);
			if (!editor.HasValue)
			{
				return null;
			}
			return editor.Value.Value;
		}

		public PythonScriptEditorForm GetScriptEditorForm(ICustomObject subject)
		{
			return GetScriptEditorForm((subject != null) ? subject.Master : null);
		}

		private PythonScriptEditorForm GetScriptEditorForm(PythonScriptWrapper script)
		{
			return GetScriptEditorForm((script != null) ? ((CustomWrapper)script).Subject : null);
		}

		public bool Open(ICollection<PythonScriptWrapper> scripts)
		{
			// If the single script already has a tab, that tab is selected and no rebuild happens.
			// Otherwise, already-open scripts are skipped and the first newly created page is
			// selected. If nothing new was created, selectedTab stays null and the current
			// selection is kept, yet true is still returned.
			if (scripts.Count == 1)
			{
				TabPage tabPage = GetTabPage(scripts.First());
				if (tabPage != null)
				{
					m_tabControl.SelectedTab = tabPage;
					return false;
				}
			}
			TabPage selectedTab = null;
			foreach (PythonScriptWrapper script in scripts)
			{
				if (GetScriptEditorForm(script) != null)
				{
					continue;
				}
				TabPage tabPage2 = CreateScriptPage(script);
				if (selectedTab == null)
				{
					selectedTab = tabPage2;
				}
			}
			UpdateDisplayedScripts(selectedTab);
			return true;
		}

		public void UpdateDisplayedScripts(TabPage selectedPage)
		{
			// Selecting is detached during the rebuild so adding, removing and selecting pages
			// neither saves scripts nor fires the create-script commands behind the "+" tabs.
			m_tabControl.SuspendLayout();
			m_tabControl.Selecting -= m_tabControl_Selecting;
			// With no page given, keep the current tab unless it is one of the "+" tabs.
			if (selectedPage == null && m_tabControl.SelectedTab != m_newTabPage && m_tabControl.SelectedTab != m_newAnalysisTabPage)
			{
				selectedPage = m_tabControl.SelectedTab;
			}
			// Stale pages are collected first because the dictionary cannot be modified while it
			// is enumerated.
			List<TabPage> list = new List<TabPage>();
			foreach (KeyValuePair<TabPage, PythonScriptEditorForm> editorPane in m_editorPanes)
			{
				if (editorPane.Value == null || !SpaceClaimUtils.IsValid(editorPane.Value.CustomObject) || !SpaceClaimUtils.IsValid(editorPane.Value.CustomObject.Document) || editorPane.Value.SimulationController == null)
				{
					list.Add(editorPane.Key);
				}
			}
			foreach (TabPage item in list)
			{
				m_tabControl.Controls.Remove(item);
				m_editorPanes.Remove(item);
			}
			// With no scripts left, the placeholder is the only page before the re-appended "+"
			// tabs. It is not in m_editorPanes, so the final step falls to SelectedIndex 0, which
			// is the placeholder.
			if (m_editorPanes.Values.Count == 0)
			{
				selectedPage = m_noScriptPage;
				if (!m_tabControl.Controls.Contains(m_noScriptPage))
				{
					m_tabControl.Controls.Add(m_noScriptPage);
				}
			}
			else if (m_tabControl.Controls.Contains(m_noScriptPage))
			{
				m_tabControl.Controls.Remove(m_noScriptPage);
			}
			foreach (KeyValuePair<TabPage, PythonScriptEditorForm> editorPane2 in m_editorPanes)
			{
				if (!m_tabControl.Controls.Contains(editorPane2.Key))
				{
					m_tabControl.Controls.Add(editorPane2.Key);
				}
			}
			// Removing and re-adding each "+" page moves it behind any script tabs just added, so
			// the two always end the strip with the analysis one last.
			if (m_tabControl.Controls.Contains(m_newTabPage))
			{
				m_tabControl.Controls.Remove(m_newTabPage);
			}
			m_tabControl.Controls.Add(m_newTabPage);
			if (m_tabControl.Controls.Contains(m_newAnalysisTabPage))
			{
				m_tabControl.Controls.Remove(m_newAnalysisTabPage);
			}
			m_tabControl.Controls.Add(m_newAnalysisTabPage);
			// Only script pages are selected directly; anything else, including a "+" tab or the
			// placeholder, falls back to the first tab.
			if (selectedPage != null && m_editorPanes.ContainsKey(selectedPage))
			{
				m_tabControl.SelectedTab = selectedPage;
			}
			else
			{
				m_tabControl.SelectedIndex = 0;
			}
			m_tabControl.ResumeLayout();
			m_tabControl.Selecting += m_tabControl_Selecting;
		}

		private void Remove(CustomObject customObject)
		{
			TabPage tabPage = GetTabPage(customObject);
			m_tabControl.Controls.Remove(tabPage);
			m_editorPanes.Remove(tabPage);
			tabPage.Dispose();
		}

		public void Remove(PythonScriptWrapper script)
		{
			Remove(((CustomWrapper)script).Subject);
		}

		public bool HasScript(ICustomObject script)
		{
			return GetScriptEditorForm(script) != null;
		}

		public bool HasAnyScript()
		{
			return m_editorPanes.Count > 0;
		}

		/// <summary>
		/// Runs on every user-driven tab change. All open editors are saved first, and the active
		/// window captured beforehand is restored afterwards.
		/// </summary>
		private void m_tabControl_Selecting(object sender, TabControlCancelEventArgs e)
		{
			Window activeWindow = Window.ActiveWindow;
			foreach (PythonScriptEditorForm value in m_editorPanes.Values)
			{
				if (value != null)
				{
					value.SaveScript();
				}
			}
			Window.ActiveWindow = activeWindow;
			if (SimulationController.ActiveSimulationOrNull != null)
			{
				// The create commands run while the "+" tab is still being selected; the new
				// script's tab appears once something calls Open for it.
				if (e.TabPage == m_newTabPage)
				{
					ModificationManager.CreateScriptCapsule.Command.Execute();
				}
				if (e.TabPage == m_newAnalysisTabPage)
				{
					ModificationManager.CreateAnalysisScriptCapsule.Command.Execute();
				}
			}
			else if (e.TabPage == m_newTabPage || e.TabPage == m_newAnalysisTabPage)
			{
				// Without an active simulation, the "+" tab is not selected and the user gets an
				// error instead.
				e.Cancel = true;
				Logger.ErrorUser(null, Resources.CouldNotCreateScriptErrorText);
			}
			// Selecting a script tab makes that script's document active.
			if (m_editorPanes.ContainsKey(e.TabPage))
			{
				m_editorPanes[e.TabPage].ActivateDocument();
			}
		}

		private void m_tabControl_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				// Count - 1 skips the last tab, which after a rebuild is the analysis "+" tab; the
				// membership check below skips the plain "+" tab and the placeholder.
				for (int i = 0; i < m_tabControl.TabPages.Count - 1; i++)
				{
					if (!m_tabControl.GetTabRect(i).Contains(e.Location))
					{
						continue;
					}
					TabPage tabPage = m_tabControl.TabPages[i];
					if (!m_editorPanes.ContainsKey(tabPage))
					{
						continue;
					}
					m_openTab = tabPage;
					PythonScriptWrapper pythonScriptWrapper = m_editorPanes[m_openTab].GetPythonScriptWrapper();
					ContextMenu contextMenu = new ContextMenu();
					contextMenu.Disposed += contextMenu_Disposed;
					MenuItem menuItem = new MenuItem();
					menuItem.Text = Resources.CloseScriptText;
					menuItem.Click += closeItem_Click;
					contextMenu.MenuItems.Add(menuItem);
					MenuItem menuItem2 = new MenuItem();
					if (pythonScriptWrapper.Enable)
					{
						menuItem2.Text = Resources.DisableScriptText;
					}
					else
					{
						menuItem2.Text = Resources.EnableScriptText;
					}
					menuItem2.Click += toggleEnableItem_Click;
					contextMenu.MenuItems.Add(menuItem2);
					// Assigning the menu to this control is what shows it for the right-click; a
					// right-click elsewhere or any other button clears it.
					base.ContextMenu = contextMenu;
					return;
				}
			}
			base.ContextMenu = null;
		}

		private void contextMenu_Disposed(object sender, EventArgs e)
		{
			m_openTab = null;
		}

		private void closeItem_Click(object sender, EventArgs e)
		{
			if (m_openTab != null)
			{
				// Selecting is detached so the selection change caused by removing the page does
				// not save scripts or fire "+" commands; UpdateDisplayedScripts then reattaches
				// nothing extra and picks the current tab.
				m_tabControl.Selecting -= m_tabControl_Selecting;
				Remove(m_editorPanes[m_openTab].CustomObject.Master);
				m_tabControl.Selecting += m_tabControl_Selecting;
				UpdateDisplayedScripts(null);
			}
		}

		private void toggleEnableItem_Click(object sender, EventArgs e)
		{
			if (m_openTab != null)
			{
				PythonScriptWrapper pythonScriptWrapper = m_editorPanes[m_openTab].GetPythonScriptWrapper();
				if (pythonScriptWrapper != null)
				{
					string comment = Resources.CanEnableForSimulationComponentText;
					if (pythonScriptWrapper.Enable)
					{
						comment = Resources.CanDisableForSimulationComponentText;
					}
					// The toggle runs as a task described by the comment matching the action, and
					// the tab icon is refreshed inside the same task.
					SpaceClaimUtils.ExecuteTask(comment, delegate
					{
						pythonScriptWrapper.Enable = !pythonScriptWrapper.Enable;
						SetScriptImage(pythonScriptWrapper);
					}, false);
				}
			}
		}
	}
}
