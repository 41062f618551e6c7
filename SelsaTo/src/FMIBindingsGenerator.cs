/*
 * Builds an XML bindings document from an FMIWrapper and saves it to a given path. The document
 * has a model root carrying the wrapper's description and one variable element per complete and
 * valid FMI variable. Invalid variables and save failures are reported as warnings on the
 * simulation's document rather than thrown. GenerateXMLBindings returns false only when saving
 * fails.
 */
using System;
using System.Linq;

using SpaceClaim.Api.V251.Extensibility;
using System.Xml.Linq;

using agx;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    class FMIBindingsGenerator
    {
        public FMIBindingsGenerator(FMIWrapper fmi, SimulationController controller)
        {
            m_fmiWrapper = fmi;
            m_simulationController = controller;
        }

        private XElement CreateModelElement()
        {
            XElement modelElement = new XElement("model");
            // A null description is written as an empty attribute, so the model element always
            // carries one.
            if (m_fmiWrapper.ModelDescription != null)
                modelElement.Add(new XAttribute("description", m_fmiWrapper.ModelDescription));
            else
                modelElement.Add(new XAttribute("description", ""));
            return modelElement;
        }

        private XElement CreateFMIVariableElement(IFMIVariable fmiVar)
        {
            XElement variable = new XElement(FMIWrapper.VARIABLE);
           
            variable.Add(new XAttribute(FMIWrapper.NAME, fmiVar.Name));
            variable.Add(new XAttribute(FMIWrapper.DESCRIPTION, fmiVar.Description));
            // The variable's object is reloaded as a dynamics selection, and its first custom
            // wrapper supplies the export UUID. This assumes the selection holds at least one
            // wrapper.
            IDynamicsCustomWrapper obj = Enumerable.First(StructureUtils.LoadDynamicsObjectsSingleSelection(fmiVar.Object).IDynamicsCustomWrappers);        
            // The export UUID string is turned into an agx Uuid and written in its string form.
            variable.Add(new XAttribute(FMIWrapper.UUID, agx.Uuid.generateFromString(obj.GetExportUUID()).str()));      
            variable.Add(new XAttribute(FMIWrapper.METHOD, fmiVar.CallString));
            variable.Add(new XAttribute(FMIWrapper.CAUSALITY, FMIUtils.GetFMIStringAttribute<FMIWrapper.Causality>(fmiVar.Causality)));
            variable.Add(new XAttribute(FMIWrapper.VARIABILITY, FMIUtils.GetFMIStringAttribute<FMIWrapper.Variability>(fmiVar.Variability)));
            // Every variable is given the fixed start value 0.
            variable.Add(new XAttribute(FMIWrapper.STARTVALUE, "0"));
         
            return variable;
        }

        public bool GenerateXMLBindings(string path)
        {
            XDocument doc = new XDocument();
            XElement model = CreateModelElement();

            doc.Add(model);

            foreach (var fmiVar in m_fmiWrapper.Variables)
            {

                // Only complete and valid variables are exported. Others produce a warning naming
                // the variable and are left out of the file.
                if (fmiVar.IsCompleteAndValid())
                {
                    XElement variableElement = CreateFMIVariableElement(fmiVar);
                    model.Add(variableElement);
                }
                else
                {
                    Logger.WarnUser(m_simulationController.Document, "Tried to export incomplete variable: " + fmiVar.Name);
                }

            }

            try
            {
                doc.Save(path);
            }
            catch (Exception e)
            {
                Logger.WarnUser(m_simulationController.Document, "Error saving materials to XML: " + e.Message);
                return false;
            }
            return true;
        }

        SelsaTo.Wrappers.V1.FMIWrapper m_fmiWrapper;
        SimulationController m_simulationController;

    };


}
