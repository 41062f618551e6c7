/*
 * Connects a Python script editor form to a script IDE obtained from a ScriptManager. The
 * constructor locates the Jedi stub folder, exposes it through an environment variable, the AGX
 * resource path and Python's sys.path, then requests the virtual IDE and registers the nested
 * Autocompletion with it. UpdateSourceCode and queryAutoComplete forward editor requests to that
 * IDE. Results come back through Autocompletion.onUpdate into OnAutocompleteUpdate, which hands
 * them to the form on its UI thread.
 */
using System;
using agx;
using agxPython;
using SpaceClaim.Api.V251;
using System.Dynamic;
using System.IO;

namespace SelsaTo.Gui
{
	public class PythonScriptEditorUtils
	{
		/// <summary>
		/// Passes a null script manager, so the internal constructor falls back to
		/// PhysicsUtils.GetScriptManager.
		/// </summary>
		public PythonScriptEditorUtils( PythonScriptEditorForm form )
			: this( form, null )
		{

		}

		public void OnAutocompleteUpdate( string sourceCode, ScriptIDEAutocompleteCollection items )
		{
			// Results that arrive after the form is closed, or while it is being disposed, are
			// dropped.
			if ( m_form == null || m_form.IsDisposed || m_form.Disposing )
				return;

			Action action = () => m_form.OnAutocompleteUpdate( sourceCode, items );
			// BeginInvoke queues the update on the form's UI thread without blocking the calling
			// thread; when already on the UI thread, the update runs directly.
			if ( m_form.InvokeRequired )
				m_form.BeginInvoke(action);
			else
				action();
		}


		public void UpdateSourceCode( string source )
		{
			Document createdDocument = null;
			// CustomObject must implement IHasDocument or the cast throws; the document only tags
			// the scope log and may stay null.
			if ( m_form != null && m_form.CustomObject != null )
				createdDocument = ( ( IHasDocument )m_form.CustomObject ).Document;

			using ( new ScopeLogger( createdDocument, "PythonScriptEditorUtils.updateSourceCode" ) )
			{
				// The handler is registered again before each forward, so the IDE reports to this
				// instance's Autocompletion.
				m_ide.setAutocomplete( m_autocompletion );
				m_ide.updateSourceCode( source );
			}
		}

		public void queryAutoComplete( string source, int line, int column, bool readOnly, bool scopeChange = false )
		{
			Document createdDocument = null;
			if ( m_form != null && m_form.CustomObject != null )
				createdDocument = ( ( IHasDocument )m_form.CustomObject ).Document;

			using ( new ScopeLogger( createdDocument, "PythonScriptEditorUtils.queryAutoComplete" ) )
			{
				m_ide.setAutocomplete( m_autocompletion );
				m_ide.queryAutoComplete( source, line, column, readOnly, scopeChange );
			}
		}

		public void Stop()
		{
			if ( m_autocompletion != null )
				m_autocompletion.stop();
		}

		/// <summary>
		/// Searches three places in order for a folder containing Momentum/v1/SimulationAPI.pyi:
		/// jedi-stubs under the plugin path, jedi-stubs under the app domain base directory, then
		/// buildOutput/x64/jedi-stubs under the current directory and each parent up to the root.
		/// Returns null when none matches.
		/// </summary>
		private static string FindMomentumStubRoot()
		{
			string pluginPath = SelsaToPlugin.PluginPath;
			string pluginRoot = string.IsNullOrEmpty(pluginPath) ? null : Path.Combine(pluginPath, "jedi-stubs");
			if (pluginRoot != null && File.Exists(Path.Combine(pluginRoot, "Momentum", "v1", "SimulationAPI.pyi")))
				return pluginRoot;

			string candidate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jedi-stubs");
			if (File.Exists(Path.Combine(candidate, "Momentum", "v1", "SimulationAPI.pyi")))
				return candidate;

			var dir = new DirectoryInfo(Directory.GetCurrentDirectory());
			while (dir != null)
			{
				candidate = Path.Combine(dir.FullName, "buildOutput", "x64", "jedi-stubs");
				if (File.Exists(Path.Combine(candidate, "Momentum", "v1", "SimulationAPI.pyi")))
					return candidate;
				dir = dir.Parent;
			}

			return null;
		}

		internal PythonScriptEditorUtils( PythonScriptEditorForm form, ScriptManager scriptManager )
		{
			Document createdDocument = null;
			if ( form != null && form.CustomObject != null )
				createdDocument = ( ( IHasDocument )form.CustomObject ).Document;

			using ( new ScopeLogger( createdDocument, "PythonScriptEditorUtils.PythonScriptEditorUtils" ) )
			{
				m_form = form;
				using ( new ScopeLogger( createdDocument, "PythonScriptEditorUtils.InitializingScriptManager" ) )
				{
					ScriptManager scriptManagerInstance;
					using ( new ScopeLogger( createdDocument, "PythonScriptEditorUtils.GettingInstance" ) )
						scriptManagerInstance = scriptManager ?? PhysicsUtils.GetScriptManager();

					// Make the Momentum module stubs (without .py extension) resolvable by Jedi at server startup
					string stubRoot = FindMomentumStubRoot();
					// Without stubs the constructor throws, so no editor utilities object is
					// created.
					if (stubRoot == null)
						throw new InvalidOperationException("Jedi is unavailable. Build Momentum to generate jedi-stubs.");
					Environment.SetEnvironmentVariable("MOMENTUM_JEDI_STUB_ROOT", stubRoot);
					// The folder that contains jedi-stubs is put at the front of the resource
					// search path.
					agxIO.Environment.instance().getFilePath(agxIO.Environment.Type.RESOURCE_PATH).pushfrontPath(Path.GetDirectoryName(stubRoot));
					// The path is placed in a Python string literal, with backslashes doubled and
					// quotes escaped. The module is inserted into sys.path only once, even if
					// several editors are created.
					scriptManagerInstance.doString(
						"import os, sys\n" +
						"stub_root = '" + stubRoot.Replace("\\", "\\\\").Replace("'", "\\'") + "'\n" +
						"os.environ['MOMENTUM_JEDI_STUB_ROOT'] = stub_root\n" +
						"if stub_root not in sys.path: sys.path.insert(0, stub_root)",
						"momentum-jedi-stubs");

					ScriptIDERef ideRef;
					// The logger is disposed in finally, so its scope ends even if
					// requestVirtualIDE throws.
					ScopeLogger scopeLogger = new ScopeLogger( createdDocument, "PythonScriptEditorUtils.RequestIDE" );
					try
					{
						ideRef = scriptManagerInstance.requestVirtualIDE("momentum");
					}
					finally { scopeLogger.Dispose(); }
					m_ide = ideRef.get();
				}
				using ( new ScopeLogger( createdDocument, "PythonScriptEditorUtils.InitializingAutoComplete" ) )
				{
					// Created only after m_ide is assigned, because it is registered with the IDE
					// right away.
					m_autocompletion = new Autocompletion( this );
					m_ide.setAutocomplete( m_autocompletion );
				}
			}
		}

		internal class Autocompletion : ScriptIDEAutocomplete
		{
			public Autocompletion( PythonScriptEditorUtils manager )
			{
				m_manager = manager;
			}

			override public bool onUpdate( string sourceCode )
			{
				// Passes the base class's current collection along with the source text to the
				// owning utils object.
				this.m_manager.OnAutocompleteUpdate( sourceCode, getCollection() );

				return true;
			}

			private PythonScriptEditorUtils m_manager;
		}

		private PythonScriptEditorForm m_form;
		private ScriptIDE m_ide;
		private Autocompletion m_autocompletion;
	}
}
