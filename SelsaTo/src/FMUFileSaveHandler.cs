/*
 * Saves the active simulation as an FMU. It stages a scene file, FMI bindings and a journal config
 * in a folder next to the target path, runs the external exporter on that folder, and then deletes
 * the folder.
 */
using System.IO;

using SpaceClaimApi = SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    /// <summary>
    /// A file type save handler for FMU files. 
    /// </summary>
    class FMUFileSaveHandler : SpaceClaimApi.FileSaveHandler
    {
        public FMUFileSaveHandler() : base("FMU1", ".fmu")
        {

        }

        /// <summary>
        /// Save the damn thing 
        /// </summary>
        public override void SaveFile(string path)
        {
            
            Logger.Info( null, "AgxFileSaveHandler.SaveFile( {0} )", path );
            string fileName = Path.GetFileNameWithoutExtension(path);
            string fileDir = Path.GetDirectoryName(path);
            string agxName = "scene.agx";
            int v = 1;
            string fmuName = fileName;
            // For a target of out/robot.fmu this gives the folder out/robot and the FMU name
            // robot. The steps below run in this fixed order, and their return values are not
            // checked.
            string fmuDir = fileDir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(path);
            SaveFMUFile.CreateDirectoryStructure(fmuDir);
            SaveFMUFile.StoreSimulation(fmuDir, agxName);
            SaveFMUFile.CreateXmlBindingFile(fmuDir);
            SaveFMUFile.StoreJournalConfig(fmuDir);
            SaveFMUFile.RunFMIExporter(fmuDir, fmuName, v);
            SaveFMUFile.CleanUp(fmuDir);
        }
    }
}
