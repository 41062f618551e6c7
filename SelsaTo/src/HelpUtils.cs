using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;

using SpaceClaim.Api.V251;
using SelsaTo.Properties;

namespace SelsaTo
{
	public static class HelpUtils
	{
		#region PROPERIES 

		/// <summary>
		/// Absolute file path of the Script API manual
		/// </summary>
		private static string ScriptAPIManualFilePath
		{
			get
			{
				return GetHelpFilePath( HelpFile.SCRIPT_API_MANUAL, "index" );
			}
		}

		/// <summary>
		/// Relative paths of the help file folders, indexed by HelpFile.
		/// </summary>
		private static string[] HELP_PATH = new string[] {
			"documentation\\UserManual\\source\\", "documentation\\html\\" };

		#endregion

		private static string GetHelpFilePath( HelpFile filePath = HelpFile.USER_MANUAL, string fileName = "index", string topic = "" )
		{
			// If there is a filename it's concatenated with the filepath and path
			if( fileName != "" )
				fileName = System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location ) + @"\" + HELP_PATH[ (int)filePath ] + fileName + ".html";
			
			// If the user manual doesn't exist (probably didn't build documentation)
			if( !File.Exists( fileName ) )
			{
				Logger.WarnUser( null, Resources.HelpFileNotFoundMessage + ": " + fileName );
				if( LicenseControl.IsDeveloperEnabled )
				{
					Logger.ShowErrorPopup( null, "User Manual is not a part of the folder\n" + Assembly.GetExecutingAssembly().Location + "\nPlease build the documentation with\ncmake --build . --target BuildSphinxDocumentation", "No User Manual in AddIn" );
				}
				// "" signals a missing file, and ShowUserManual checks for it; ShowScriptAPIManual
				// does not.
				return "";
			}

			if( topic != "" )
				topic = "#" + topic;
			// Backslashes become forward slashes to form a valid file URI, with the topic appended
			// as a fragment.
			return ( "file:///" + @fileName + topic ).Replace('\\', '/');
		}


		public static void ShowScriptAPIManual()
		{
			OpenURL( ScriptAPIManualFilePath );
		}

		/// <summary>
		/// Function for opening a URL
		/// </summary>
		/// <param name="address"></param>
		private static void OpenURL( string address )
		{
			// The shell launch runs on its own thread so that a slow browser start does not block
			// the CAD UI; errors are only logged.
			Action showAction = new Action( () =>
			{
				try
				{
					// Disposing the Process object releases only the handle, while the launched
					// browser keeps running.
					using( Process process = new Process() )
					{
						process.StartInfo.FileName = address;
						process.Start();
					}
				}
				catch( Exception e )
				{
					Logger.ErrorUser( null, e.Message );
				}
			} );
			new System.Threading.Thread( new System.Threading.ThreadStart( showAction ) ).Start();
		}

		public static void ShowUserManual( string file = "index", string topic = "" )
		{
			string url = GetHelpFilePath( HelpFile.USER_MANUAL, file, topic );
			if( !string.IsNullOrEmpty( url ) )
			{
				OpenURL( url );
			}
		}

		/// <summary>
		/// Opens the web address to the Momentum Granular home page with the default web browser.
		/// </summary>
		public static void ShowGranularHomePage()
		{
			OpenURL( "https://www.vendor.example/momentum-granular/" );
		}

		/// <summary>
		/// Opens the web address to the Momentum tutorials with the default web browser.
		/// </summary>
		public static void ShowTutorials()
		{
			OpenURL( "https://www.vendor.example/momentum-tutorials" );
		}

		public static string GetHelpId( string file, string topic = "" )
		{
			return GetHelpFilePath( HelpFile.USER_MANUAL, file, topic );
		}

		/// <summary>
		/// The declaration order defines the indices into HELP_PATH.
		/// </summary>
		private enum HelpFile
		{
			USER_MANUAL,
			SCRIPT_API_MANUAL
		};
	}
}
