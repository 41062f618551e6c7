/*
 * Saves the simulation as an .agx file, then writes a .path text file beside it with the polyline
 * points of one curve from the active document's main part. That curve is the one named
 * PathToFollow, or the only curve when the part has exactly one. Otherwise, or when the polyline
 * is empty, the user gets an error and no path file is written. Each point becomes one line of
 * three space-separated coordinates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using SpaceClaim.Api.V251.Extensibility;
using SelsaTo.Properties;

namespace SelsaTo
{
	class AgxFilePathFileSaveHandler : FileSaveHandler
	{
		public AgxFilePathFileSaveHandler() :
			base(Resources.AgxSimulationFileFormat + " with a path file", ".agx")
		{
		}

		public override void SaveFile(string path)
		{
			Window activeWindow = Window.ActiveWindow;
			Document geom_doc = null;
			if (activeWindow != null)
				geom_doc = activeWindow.Document;
			Logger.Info(geom_doc, "AgxFilePathFileSaveHandler.SaveFile( {0} )", path);
			// The .agx file is written before any curve checks, so it exists even if the path step
			// fails or no window is open.
			SaveAgXFile.Save(path);

			IList<Point> points = null;
			var options = PolylineOptions.Default;
			string path_name = "PathToFollow";

			if (geom_doc == null)
				return;

			foreach (var curve in geom_doc.MainPart.Curves)
			{
				if (curve.Name == path_name)
				{
					points = curve.Shape.GetPolyline(options);
					break;
				}
			}
			if (points == null)
			{
				//If it only exist one curve then we assuem that is the path curve
				if (geom_doc.MainPart.Curves.Count == 1)
					points = geom_doc.MainPart.Curves.First().Shape.GetPolyline(options);
				else
				{
					Logger.ErrorUser(geom_doc, "A path with the name \"{0}\" was not found.", path_name);
					return;
				}
			}

			if (points.Count == 0)
			{
				Logger.ErrorUser(geom_doc, "The path could not be converted to a poly line.");
				return;
			}



			try
			{
				// Forcing a period as decimal separator keeps the coordinates the same in every
				// locale, e.g. 1.5 rather than 1,5.
				System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
				nfi.NumberDecimalSeparator = ".";

				using (StreamWriter file2 = new System.IO.StreamWriter(
					Path.GetDirectoryName(path) + @"\" + Path.GetFileNameWithoutExtension(path) + ".path"))
				{
					foreach (Point p in points)
					{
						file2.WriteLine("{0} {1} {2}",
							p.X.ToString(nfi),
							p.Y.ToString(nfi),
							p.Z.ToString(nfi));
					}
				}
			}
			catch (Exception e)
			{
				Logger.ErrorUser(geom_doc, "The path could not be written to the path file: {0}", e.Message);
			}
		}
	}
}
