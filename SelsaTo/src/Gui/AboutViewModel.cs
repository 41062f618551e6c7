/*
 * Backs an About dialog by building a title and a multi-line text from assembly attributes,
 * license state and AGX library version data, then pushing that text into an
 * IRichTextBoxManipulator. Four lazily created commands each call Close and then act: do nothing
 * more, check for updates, open the license entry capsule, or gather recent log files into a
 * Report folder and show them in Explorer. Clicked hyperlinks also close the dialog and open the
 * link through the shell. License changes re-raise LicenseName so bindings reread it.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using SelsaTo.Extensibility;
using agx;

namespace SelsaTo.Gui
{
	public class AboutViewModel : ViewModelBase
	{
		/// <summary>
		/// Leaves m_richTextBox null and skips event wiring and UpdateText, so Title stays null
		/// until UpdateText is called; the null-conditional SetText call covers the missing box.
		/// </summary>
		public AboutViewModel()
		{
		}

		public AboutViewModel( IRichTextBoxManipulator richTextBox )
		{
			// The box is stored before UpdateText runs at the end of the constructor, otherwise
			// the null-conditional SetText call would skip it.
			this.m_richTextBox = richTextBox;
			richTextBox.HyperLinkPressed += new EventHandler<LinkEventArgs>( this.HyperLinkPressed );
			// The handler captures this view model on a static event; assigning LicenseName only
			// raises PropertyChanged, because the getter reads LicenseControl.Name directly.
			LicenseControl.Changed += ( s, e ) =>
			{
				this.LicenseName = LicenseControl.Name;
			};

			this.UpdateText();
		}

		public System.Windows.Input.ICommand Ok
		{
			get
			{
				// Created on first read and cached in m_okCommand; its can-execute delegate always
				// returns true, as in the other three commands.
				return this.m_okCommand ??
					   ( this.m_okCommand =
						   new RelayCommand( delegate ( object obj )
						   {
							   this.OkButton();
						   }, delegate ( object obj )
						   {
							   return true;
						   } ) );
			}
		}

		public System.Windows.Input.ICommand Update
		{
			get
			{
				return this.m_updateCommand ??
					   ( this.m_updateCommand =
						   new RelayCommand( delegate ( object obj )
						   {
							   this.UpdateButton();
						   }, delegate ( object obj )
						   {
							   return true;
						   } ) );
			}
		}

		internal void HyperLinkPressed( object sender, LinkEventArgs e )
		{
			this.Close();

			// NavigateUri is handed to Process.Start, which opens it with the shell's default
			// handler for that scheme.
			Process.Start( e.Hyperlink.NavigateUri.ToString() );
		}

		public System.Windows.Input.ICommand LogFiles
		{
			get
			{
				return this.m_logFilesCommand ??
					   ( this.m_logFilesCommand =
						   new RelayCommand( delegate ( object obj )
						   {
							   this.LogFileButton();
						   }, delegate ( object obj )
						   {
							   return true;
						   } ) );
			}
		}

		public System.Windows.Input.ICommand Unlock
		{
			get
			{
				return this.m_unlockCommand ??
					   ( this.m_unlockCommand =
						   new RelayCommand( delegate ( object obj )
						   {
							   this.UnlockButton();
						   }, delegate ( object obj )
						   {
							   return true;
						   } ) );
			}
		}

		public string Title
		{
			get
			{
				return this.m_title;
			}
			set
			{
				this.m_title = value;
				this.OnPropertyChanged( "Title" );
			}
		}

		public string LicenseName
		{
			get
			{
				return LicenseControl.Name;
			}
			set
			{
				// The assigned value is ignored; setting anything just tells bindings to reread
				// LicenseControl.Name.
				this.OnPropertyChanged( "LicenseName" );
			}
		}

		private void OkButton()
		{
			this.Close();
		}

		private void UpdateButton()
		{
			this.Close();

			UpdaterUtils.CheckForUpdates( true );
		}

		private void UnlockButton()
		{
			this.Close();

			ModificationManager.EnterLicenseCapsule.Show();
		}

		private void LogFileButton()
		{
			this.Close();

			var docPath = SelsaToPlugin.DocumentPath;

			var SpaceClaimLogFilePath = new DirectoryInfo(Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"SpaceClaim",
				"Log files"
			));

			var selsaToLogFilePath = new DirectoryInfo(Path.Combine(
				docPath,
				"log files"
			));

			var reportPath = new DirectoryInfo(Path.Combine(
				docPath,
				"Report"
			));

			var files = new List<FileInfo>();

			var momentumDynLogFile = agx.Logger.instance().getLogFilename();

			try
			{
				// Old files in Report are deleted so only this run's copies get selected later;
				// subdirectories are left alone. Any failure here is swallowed, and copies into a
				// missing folder then fail silently as well.
				if ( reportPath.Exists )
				{
					foreach ( var file in reportPath.EnumerateFiles() )
					{
						file.Delete();
					}
				}
				else
				{
					reportPath.Create();
				}
			}
			catch
			{
				// noop
			}

			// Each source contributes at most its two newest .log files, so files ends up with up
			// to four successfully copied entries.
			CopyLogFilesTo( SpaceClaimLogFilePath, reportPath, files );
			CopyLogFilesTo( selsaToLogFilePath, reportPath, files );

			var argument = "";

			// Aggregate without a seed throws on an empty sequence, which the Count check
			// prevents; two copies a.log and b.log give /select, "...\a.log" /select, "...\b.log".
			if ( files.Count > 0 )
			{
				argument = files.Select( f => "/select, \"" + f.FullName + "\"" )
												.Aggregate( ( a, b ) => a + " " + b );
			}
			else if ( File.Exists( momentumDynLogFile ) )
			{
				// The AGX logger file is selected only when nothing was copied, and only if that
				// file exists.
				argument = "/select, \"" + momentumDynLogFile + "\"";
			}

			// With an empty argument Explorer is not started at all.
			if ( argument != "" )
			{
				Process.Start( "explorer.exe", argument );
			}
		}

		public void UpdateText()
		{
			// The title is the AboutText resource, a space, then AssemblyTitle.
			this.Title = string.Format( "{0} {1}", Properties.Resources.AboutText, AssemblyTitle );

			var aboutText = AssemblyDescription;

			var SampleModels = Properties.Resources.AboutForSampleModelsText;

			aboutText = aboutText + SampleModels + "\r\n";

			aboutText += Properties.Resources.DynamicsForSpaceClaimWebLink + "\r\n";

			m_richTextBox?.SetText( aboutText );
		}

		public static string AssemblyTitle
		{
			get
			{
				// Falls back to the assembly file name without extension when the title attribute
				// is missing or empty; a CodeBase URI ending in SelsaTo.dll yields SelsaTo.
				object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyTitleAttribute ), false );
				if ( customAttributes.Length > 0 )
				{
					AssemblyTitleAttribute assemblyTitleAttribute = ( AssemblyTitleAttribute )customAttributes[ 0 ];
					if ( assemblyTitleAttribute.Title != "" )
					{
						return assemblyTitleAttribute.Title;
					}
				}
				return Path.GetFileNameWithoutExtension( Assembly.GetExecutingAssembly().CodeBase );
			}
		}

		string GetAssemblyDescription()
		{
			var attrs = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyDescriptionAttribute ), false );
			// Returns an empty string rather than null when the attribute is absent.
			if ( attrs.Length == 0 )
				return "";

			return ( ( AssemblyDescriptionAttribute )attrs[ 0 ] ).Description;
		}
		public string AssemblyDescription
		{
			get
			{
				string licenseName;

				// Exactly one of three license blocks is chosen, each starting with a blank line:
				// an invalid-license notice with contact text when basic use is disabled, a
				// host-provided license note, or the current license's name, end date and
				// licensee.
				if ( !LicenseControl.IsBasicEnabled )
					licenseName = "\r\n\r\n" +
						Properties.Resources.InvalidLicenseText +
						"\r\n" +
						string.Format( Properties.Resources.EmailContactText );
				else if ( LicenseControl.IsSpaceClaimMelnevexLicense )
					licenseName = "\r\n\r\n" +
						Properties.Resources.LicenseEnabledBySpaceClaimText;
				else
					licenseName = "\r\n\r\n" +
						Properties.Resources.LicenseText + " " + LicenseControl.Name + "\r\n" +
						Properties.Resources.AboutValidUntilText + " " + LicenseControl.EndDate + "\r\n" +
						Properties.Resources.AboutLicenseeText + " " + LicenseControl.User + ", " + LicenseControl.Contact;

				// The AGX and Python versions are read from agxSWIG on every get, so the text
				// reflects the native library actually loaded.
				return GetAssemblyDescription() + licenseName + "\r\n\r\n" +
					Properties.Resources.AboutVersionText + " 2.9.5\r\n" +
					Properties.Resources.AboutSerializationText + " " + VersionUtils.CURRENT_SERIALIZATION.ToString() + "\r\n" +
					Properties.Resources.AboutAddInRevisionText + " 65a3a4c59\r\n" +
					Properties.Resources.AboutCopyrightText + " " + this.AssemblyCopyright + "\r\n\r\n" +
					"AGX Dynamics " + Properties.Resources.AboutVersionText.ToLower() + " " + agxSWIG.agxGetVersion(true) + "\r\n" +
					"Built with Python version: " + agxSWIG.agxGetPythonVersion() + "\r\n" +
					Properties.Resources.AboutBuildDateText + " " + VersionUtils.BUILD_DATE + "\r\n\r\n";
			}
		}

		public static string AssemblyProduct
		{
			get
			{
				object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyProductAttribute ), false );
				if ( customAttributes.Length == 0 )
				{
					return "";
				}
				return ( ( AssemblyProductAttribute )customAttributes[ 0 ] ).Product;
			}
		}

		public string AssemblyCopyright
		{
			get
			{
				object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyCopyrightAttribute ), false );
				if ( customAttributes.Length == 0 )
				{
					return "";
				}
				return ( ( AssemblyCopyrightAttribute )customAttributes[ 0 ] ).Copyright;
			}
		}

		public string AssemblyCompany
		{
			get
			{
				object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes( typeof( AssemblyCompanyAttribute ), false );
				if ( customAttributes.Length == 0 )
				{
					return "";
				}
				return ( ( AssemblyCompanyAttribute )customAttributes[ 0 ] ).Company;
			}
		}

		/// <summary>
		/// Recurses into children first, so a parent that becomes empty once its empty children are
		/// removed is deleted too; a folder a holding only an empty b loses b, then a itself. A
		/// directory that vanishes before Delete is ignored.
		/// </summary>
		private void DeleteEmptySubDirectories( string dir )
		{
			foreach ( string d in Directory.EnumerateDirectories( dir ) )
			{
				this.DeleteEmptySubDirectories( d );
			}

			IEnumerable<string> entries = Directory.EnumerateFileSystemEntries( dir );
			if ( !entries.Any() )
			{
				try
				{
					Directory.Delete( dir );
				}
				catch ( DirectoryNotFoundException )
				{
				}
			}
		}

		private void CopyLogFilesTo( DirectoryInfo source, DirectoryInfo destination, List<FileInfo> files )
		{
			if ( source.Exists )
			{
				// Sorted newest first by LastWriteTime and limited to two; copies overwrite
				// same-named files in the destination, and a failed copy is skipped without being
				// added to files.
				foreach ( FileInfo file in source.GetFiles( "*.log" ).OrderByDescending( f => f.LastWriteTime ).Take( 2 ) )
				{
					try
					{
						files.Add( file.CopyTo( Path.Combine( destination.FullName, file.Name ), true ) );
					}
					catch
					{
						// noop
					}
				}
			}
		}

		private System.Windows.Input.ICommand m_okCommand;
		private System.Windows.Input.ICommand m_logFilesCommand;
		private System.Windows.Input.ICommand m_unlockCommand;
		private System.Windows.Input.ICommand m_updateCommand;
		private string m_title;
		private IRichTextBoxManipulator m_richTextBox;
	}
}
