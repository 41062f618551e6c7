/*
 * Writes the document's plot setup to an XML file. The root "Plot" element holds a MetaData
 * element with the sample interval and one Figure element per figure. Each Figure contains Curve
 * elements built by CreateCurve, which calls CreateAxis for the X and Y axes. Curves that use
 * stored data or lack an axis are skipped. A curve whose axis cannot be described is dropped, and
 * a figure left with no curves is not written. Save errors are reported to the user and turn into
 * a false result.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251.Extensibility;
using SpaceClaim.Api.V251;

namespace SelsaTo
{
    public static class PlotXMLExporter
    {
        public static bool ExportPlotDataToXML(string filename, DynamicsObjects dos, SimulationData simulationData)
        {
            XDocument doc = new XDocument();
            XElement plot = CreatePlotHeader();
            doc.Add(plot);

            XElement metaData = new XElement("MetaData");
            // Interval between journal samples, e.g. a journal frequency of 100 gives 0.01.
            metaData.Add(new XAttribute("PlotTimeStep", 1.0 / dos.SimWrapper.JournalFrequency));
            plot.Add(metaData);

            foreach (var figure in dos.Plot.Figures)
            {
                XElement figureElement = new XElement("Figure");
                figureElement.Add(new XAttribute("Name", figure.Name));
                // Counts only curves actually appended, so a figure whose curves were all rejected
                // is left out.
                uint count = 0;
                foreach (var curve in figure.Curves)
                {
                    if (curve.UseStoredData || curve.XAxis == null || curve.YAxis == null) // don't export use_stored curves nor if anything is null
                        continue;
                    var c = CreateCurve(curve, dos, simulationData);
                    if (c != null)
                    {
                        figureElement.Add(c);
                        ++count;
                    }
                }

                if (count > 0) // don't export empty figures
                    plot.Add(figureElement);
            }

            try
            {
                doc.Save(filename);
            }

            catch (Exception)
            {
                Logger.WarnUser(null, "Could not export plot file!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one axis element of type Time, Object or ContactForces. It returns null when the
        /// axis is neither time nor bound to an object, which makes CreateCurve discard the whole
        /// curve. Identifiers are agx UUIDs generated from each wrapper's export UUID string. The
        /// shared unit, name, isLogarithmic and isVector attributes are added only to a non-null
        /// result.
        /// </summary>
        static XElement CreateAxis(string name, IPlotAxis axis, DynamicsObjects dos, SimulationData data)
        {
            XElement result = new XElement(name);
            bool isVector = false;

            if (axis.IsTime)
            {
                result.Add(new XAttribute("type", "Time"));
            }
            else if (axis.Object != null)
            {
                if (!axis.ContactForces)
                {
                    result.Add(new XAttribute("type", "Object"));
                    // The first custom wrapper of the selected object supplies the uuid and the
                    // ObjectType attribute.
                    var dynamicsObjects = StructureUtils.LoadDynamicsObjectsSingleSelection(axis.Object);
                    var wrapper = dynamicsObjects.IDynamicsCustomWrappers.First();
                    result.Add(new XAttribute("uuid", agx.Uuid.generateFromString(wrapper.GetExportUUID()).str()));
                    result.Add(new XAttribute("ObjectType", wrapper.GetType().ToString()));
                    result.Add(new XAttribute("method", axis.CallString));
                    string callString = axis.CallString;
                    string objectTypeString = CallTree.GetTypeStringFromCustomObject(axis.Object);
                    // The vector flag comes from looking up "<type>.<call string>" in the function
                    // tree; Time and ContactForces axes keep false.
                    isVector = SelsaTo.Extensibility.ModificationManager.FunctionTree.IsVector(objectTypeString + "." + callString);
                }
                else // Assume contact forces here for now, easier to do serialization in pure agx
                {
                    result.Add(new XAttribute("type", "ContactForces"));
                    result.Add(new XAttribute("method", axis.CallString));

                    // True when either contact side resolves to an agx particle system in the
                    // simulation data.
                    bool hasPS = (data.GetAgxParticleSystem(axis.FirstContact) != null) || (data.GetAgxParticleSystem(axis.SecondContact) != null);
                    result.Add(new XAttribute("hasParticleSystem", hasPS));

                    // uuid1 and uuid2 are written independently, so a contact axis may carry one,
                    // both or neither.
                    if (axis.FirstContact != null)
                    {
                        var dynamicsObjects = StructureUtils.LoadDynamicsObjectsSingleSelection(axis.FirstContact);
                        var wrapper = dynamicsObjects.IDynamicsCustomWrappers.First();
                        result.Add(new XAttribute("uuid1", agx.Uuid.generateFromString(wrapper.GetExportUUID()).str()));
                    }

                    if (axis.SecondContact != null)
                    {
                        var dynamicsObjects = StructureUtils.LoadDynamicsObjectsSingleSelection(axis.SecondContact);
                        var wrapper = dynamicsObjects.IDynamicsCustomWrappers.First();
                        result.Add(new XAttribute("uuid2", agx.Uuid.generateFromString(wrapper.GetExportUUID()).str()));
                    }
                }

                // Observer references are written for both object and contact-force axes whenever
                // they are set.
                if (axis.RelativeObserver != null)
                {
                    var wrapper = axis.RelativeObserver;
                    result.Add(new XAttribute("relativeObserver", agx.Uuid.generateFromString(wrapper.GetExportUUID()).str()));
                }

                if (axis.FrameObserver != null)
                {
                    var wrapper = axis.FrameObserver;
                    result.Add(new XAttribute("frameObserver", agx.Uuid.generateFromString(wrapper.GetExportUUID()).str()));
                }

            }
            else
                result = null;

            if (result != null)
            {
                result.Add(new XAttribute("unit", axis.Unit));
                result.Add(new XAttribute("name", axis.Name));
                result.Add(new XAttribute("isLogarithmic", axis.IsLogarithmic));
                result.Add(new XAttribute("isVector", isVector));
            }

            return result;
        }
        /// <summary>
        /// The X axis is built before the Y axis; if either returns null the curve yields null and
        /// nothing of it is exported.
        /// </summary>
        static XElement CreateCurve(IPlotCurve curve, DynamicsObjects dos, SimulationData simulationData)
        {
            XElement result = new XElement("Curve");
            result.Add(new XAttribute("id", curve.Id));
            result.Add(new XAttribute("color", curve.Color.ToString()));

            XElement xaxis = CreateAxis("XAxis", curve.XAxis, dos, simulationData);
            if (xaxis == null)
                return null;
            result.Add(xaxis);

            XElement yaxis = CreateAxis("YAxis", curve.YAxis, dos, simulationData);
            if (yaxis == null)
                return null;
            result.Add(yaxis);
            result.Add(new XAttribute("name", curve.Name));
            return result;
        }

        static XElement CreatePlotHeader()
        {
            XElement header = new XElement("Plot");
            return header;
        }

        /// <summary>
        /// A saved document gets the file beside it. An unsaved one (empty path) gets a fixed name
        /// in the temp directory, so unsaved documents share that file.
        /// </summary>
        public static string GenerateDefaultPlotConfigurationFilename(Document document)
        {
            if (document.Path != "")
            {
                return Path.Combine(Path.GetDirectoryName(document.Path), "plotConfiguration.xml");
            }

            // Ignore empty paths, use temp instead since they could be documents that have not been saved yet (closing the documents will remove these plot configuration files from disk)
            return Path.GetTempPath() + Path.DirectorySeparatorChar + "plotConfiguration.xml";
        }

    }
}
