/*
 * Saves the simulation as an .agx file, then writes each Python script of the document's dynamics
 * objects to its own .mpy file in the same folder. The file name joins the document's file name
 * and the script's name, e.g. document Crane and script Init give Crane_Init.mpy.
 */
using System;
using System.IO;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Properties;

namespace SelsaTo
{
	class AgxFileWithPythonScriptsSaveHandler : FileSaveHandler
	{
		public AgxFileWithPythonScriptsSaveHandler() :
			base(Resources.AgxSimulationFileWithPythonScriptsFormat, ".agx")
		{
		}

		public override void SaveFile(string path)
		{
			Window activeWindow = Window.ActiveWindow;
			Document geomDoc = null;
			if (activeWindow != null)
				geomDoc = activeWindow.Document;
			
			Logger.Info(geomDoc, "AgxFileWithPythonScriptsSaveHandler.SaveFile( {0} )", path);

			SaveAgXFile.Save(path);

			var pythonScripts = StructureUtils.LoadDynamicsObjects(geomDoc).PythonScripts;
			foreach (var pythonScriptWrapper in pythonScripts)
			{
				string mpyPath = Path.GetFileNameWithoutExtension(geomDoc.Path) + "_" + pythonScriptWrapper.Name + ".mpy";
				try
				{
					using (var file = new StreamWriter(Path.GetDirectoryName(path) + Path.DirectorySeparatorChar + mpyPath))
						file.Write(pythonScriptWrapper.Script);
				}
				catch (Exception e)
				{
					// A failed write is reported and the loop moves on to the next script.
					Logger.ErrorUser(geomDoc, Resources.ErrorWritingScriptFile, e.Message);
				}
			}
		}
	}
}
