/*
 * Opens or creates an Excel workbook through late-bound COM calls, loading the interop assembly by
 * reflection so the program still runs where Excel is absent. The constructor wires worksheet,
 * workbook and simulation events: play starts screen-update batching, pause ends it, saving
 * records the workbook path in the document's dynamics data, and closing detaches the simulation
 * handlers and clears the simulation's reference. Check HasExcel before constructing, since the
 * constructor calls into the loaded assembly.
 */
using System;
using System.Linq;
using System.Reflection;
using SelsaTo.Properties;
namespace SelsaTo
{
    public partial class ExcelApplication
    {
        private dynamic m_applicationDocument;
        private dynamic m_workBook;
        private dynamic m_workSheet;
        private SimulationController m_sim;
        private bool m_allowScreenUpdate;
        private int m_lastNumRows = -1;

        // Dynamically load Excel so only those with Excel installed and activated in the SpaceClaim license can get Excel functionality
        private static Assembly m_EXCEL_DLL;
        private static Assembly EXCEL_DLL
        {
            get
            {
                // The result is cached once found; if every load fails the field stays null and
                // probing repeats on the next access.
                if (m_EXCEL_DLL == null)
                {
                   
                    // Without a registered Excel ProgID, no interop load is attempted.
                    if (Type.GetTypeFromProgID("Excel.Application") == null) // Excel isn't installed
                        return null;

                    string[] EXCEL_DLL_STRING = { 
                        "Microsoft.Office.Interop.Excel, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
                        "Microsoft.Office.Interop.Excel, Version=14.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c",
                        "Microsoft.Office.Interop.Excel, Version=15.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c"
                    };
                    bool found = false;
                    // Versions are tried in array order, stopping at the first that loads; each
                    // failed load is swallowed.
                    for (int i = 0; i < EXCEL_DLL_STRING.Length && !found; i++)
                    {
                        try
                        {
                            m_EXCEL_DLL = Assembly.Load(EXCEL_DLL_STRING[i]);
                            found = true;
                        }
                        catch (Exception) {}
                    }
                }
                return m_EXCEL_DLL;
            }
        }
        /// <summary>
        /// Both the assembly and the license flag are required.
        /// </summary>
        public static bool HasExcel { get { return EXCEL_DLL != null && LicenseControl.IsDeveloperEnabled; } }

        public ExcelApplication(SimulationController sim, string fileName)
        {

            EXCEL_DLL.GetExportedTypes(); // Somehow this is needed for the below to work

            m_sim = sim;
            // Single throws if no exported type, or more than one, is named ApplicationClass.
            Type applicationType = EXCEL_DLL.GetTypes().Single(t => t.Name == "ApplicationClass");
            m_applicationDocument = Activator.CreateInstance(applicationType);
            // An empty name means a new workbook; otherwise the path is stored only after Open
            // succeeds, and any failure is rethrown with the file name.
            if (fileName == "")
            {
                m_workBook = m_applicationDocument.Workbooks.Add();
            }
            else
            {
                try
                {
                    m_workBook = m_applicationDocument.Workbooks.Open(fileName, Type.Missing, false);
                    StructureUtils.LoadDynamicsObjects(m_sim.Document).Excel.ExcelPath = fileName;
                }
                catch (Exception)
                {
                    throw new Exception(Resources.CouldNotOpenExcelFile + " " + fileName);
                }
            }

			m_workSheet = m_applicationDocument.ActiveSheet;
            m_workSheet.Change += new Action<object>(m_workSheet_Change);

            m_workBook.BeforeClose += new Action<object>(m_workBook_BeforeClose);
            m_workBook.AfterSave += new Action<bool>(m_workBook_AfterSave);

            m_sim.BeforePlay += new EventHandler(m_sim_BeforePlay);
            m_sim.Paused += new EventHandler(m_sim_Paused);

            ClearSheetAndSetup();

            m_applicationDocument.Visible = true;
        }

        private void m_workBook_AfterSave(bool Success)
        {
            var dynamicsObjects = StructureUtils.LoadDynamicsObjects(m_sim.Document);
            // FullName reflects the path after a Save As, so the stored path follows the new file.
            dynamicsObjects.Excel.ExcelPath = m_workBook.FullName;
        }

		private void m_workBook_BeforeClose(object Cancel)
        {
            m_sim.ExcelApplication = null;
            // Removing with a new delegate works because delegates to the same instance method
            // compare equal.
            m_sim.BeforePlay -= new EventHandler(m_sim_BeforePlay);
            m_sim.Paused -= new EventHandler(m_sim_Paused);
        }

        private void m_sim_Paused(object sender, EventArgs e)
        {
            EndScreenUpdate(true);
        }

        private void m_sim_BeforePlay(object sender, EventArgs e)
        {
            InitScreenUpdate(true);
        }
    }
}
