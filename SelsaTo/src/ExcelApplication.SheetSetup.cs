/*
 * Rebuilds the linked worksheet from the document's Excel variables. Valid variables are split
 * into inputs (FROM_DOCUMENT) and outputs (TO_DOCUMENT), and each is written as a name, value and
 * unit row under its own header row. Each variable then gets an ExcelIndex that names its value
 * cell. Workbook names are gathered before the layout and passed to every SetValue call, and any
 * name still in that list afterwards has its cell cleared and is deleted. Screen updating is
 * suspended during the rewrite, and if resuming it fails, a one-second timer keeps retrying.
 */
using Microsoft.CSharp.RuntimeBinder;
using MathNet.Numerics.LinearAlgebra;
using SelsaTo.Wrappers.V1;
using SpaceClaim.Api.V251.Geometry;
using SpaceClaim.Api.V251.Modeler;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace SelsaTo
{
    public partial class ExcelApplication
    {
        /// <summary>
        /// Lays out the variables on the sheet and clears stale named ranges
        /// </summary>
        public void ClearSheetAndSetup()
        {
            ExcelWrapper excelWrapper = StructureUtils.LoadDynamicsObjects(m_sim.Document).Excel;
            excelWrapper.Validate(false);

            using (SharedProgressTracker tracker = SharedProgressTracker.Create(m_sim.Document, Properties.Resources.RefreshingExcelText, excelWrapper.NumVariables, 1))
            {
                InitScreenUpdate(false);

                List<IExcelVariable> inputVars = new List<IExcelVariable>();
                List<IExcelVariable> outputVars = new List<IExcelVariable>();
                foreach (IExcelVariable excelVariable in excelWrapper.Variables)
                {
                    // Incomplete or invalid variables get no row, and their ExcelIndex is left as
                    // it was. Variables whose direction is neither value are skipped too.
                    if (!excelVariable.IsCompleteAndValid())
                        continue;

                    if (excelVariable.Direction == ExcelWrapper.Direction.TO_DOCUMENT)
                        outputVars.Add(excelVariable);
                    else if (excelVariable.Direction == ExcelWrapper.Direction.FROM_DOCUMENT)
                        inputVars.Add(excelVariable);
                }

                ExecuteExcelCommand(() =>
                {
                    var rows = m_workSheet.Rows[1];
                    return rows;
                });

                var workBookNames = ExecuteExcelCommand(() =>
                    {
                        return m_workBook.Names;
                    });
                int count = ExecuteExcelCommand(() => workBookNames.Count);

                List<string> names = new List<string>();
                // Snapshot of every workbook-level name. The strings left in this list after the
                // layout count as stale.
                foreach (var name in (IEnumerable)workBookNames)
                    ExecuteExcelCommand(() => names.Add(((dynamic)name).Name), 10);

                MoveOutOfTheWay();

                // Rows are laid out in order. With two inputs and one output, row 1 is the input
                // header, rows 2–3 hold the inputs, row 4 is the output header and row 5 holds the
                // output.
                int row = 1;

                SetValue("A", row, Properties.Resources.InputText, "InputNameHeader", names, false);
                names.Remove("InputHeaderName");
                SetValue("B", row, Properties.Resources.ValueText, "InputValueHeader", names, false);
                SetValue("C", row, Properties.Resources.UnitText, "InputUnitHeader", names, false);
                row++;

                foreach (IExcelVariable vartoSet in inputVars)
                {
                    tracker.Progress++;
                    SetValue("A", row, vartoSet.Name, vartoSet.GetUniqueID() + "Name", names, false);
                    if (vartoSet.ValueType == ExcelWrapper.ValueType.REAL)
                        this.SetValue("B", row, PhysicsUtils.GetDefaultValue(vartoSet), vartoSet.GetUniqueID() + "Value", names);
                    else if (vartoSet.ValueType == ExcelWrapper.ValueType.BOOLEAN)
                        this.SetValue("B", row, PhysicsUtils.GetDefaultValue(vartoSet), vartoSet.GetUniqueID() + "Value", names);

                    // The index stores the defined name "<id>Value" rather than a cell address, so
                    // later reads find the cell by name even if rows move.
                    vartoSet.ExcelIndex = new ExcelWrapper.ExcelIndex(vartoSet.GetUniqueID() + "Value");
                    SetValue("C", row, PhysicsUtils.GetUnitString(vartoSet), vartoSet.GetUniqueID() + "Unit", names, false);
                    ++row;
                }

                SetValue("A", row, Properties.Resources.OutputText, "OutputNameHeader", names, false);
                SetValue("B", row, Properties.Resources.ValueText, "OutputValueHeader", names, false);
                SetValue("C", row, Properties.Resources.UnitText, "OutputUnitHeader", names, false);
                row++;

                foreach (IExcelVariable vartoFetch in outputVars)
                {
                    SetValue("A", row, vartoFetch.Name, vartoFetch.GetUniqueID() + "Name", names, false);

                    // Outputs are seeded with a placeholder of 0 or false. Other value types leave
                    // column B unwritten but still receive an index below.
                    if (vartoFetch.ValueType == ExcelWrapper.ValueType.REAL)
                        this.SetValue("B", row, 0, vartoFetch.GetUniqueID() + "Value", names, false);
                    else if (vartoFetch.ValueType == ExcelWrapper.ValueType.BOOLEAN)
                        this.SetValue("B", row, false, vartoFetch.GetUniqueID() + "Value", names, false);

                    vartoFetch.ExcelIndex = new ExcelWrapper.ExcelIndex(vartoFetch.GetUniqueID() + "Value");
                    this.SetValue("C", row, PhysicsUtils.GetUnitString(vartoFetch), vartoFetch.GetUniqueID() + "Unit", names, false);
                    ++row;
                }

                //Get rid of all the stale named ranges
                foreach (string n in names)
                {
                    // Each stale range is resolved and blanked, by writing a 1x1 array holding
                    // null to Value2, while its name still exists. The names are deleted only in
                    // the next loop.
                    var toRange = m_workSheet.Range[n];
                    object[,] asRange = new object[1,1]{{null}};

                    ExecuteExcelCommand(() => toRange.Value2 = asRange, 10);
                }
                // A second pass over the same Names collection deletes each workbook name whose
                // text is still in the stale list.
                foreach (var name in (IEnumerable)workBookNames)
                    if(names.Contains(ExecuteExcelCommand(() => (((dynamic)name).Name))))
                        ExecuteExcelCommand(() => ((dynamic)name).Delete(), 10);

                tracker.SetMessage("");
                
                // This is one past the last written row. In the example above, the loop ends with
                // row = 6.
                m_lastNumRows = row;
            }
            // This runs after the using block, so the progress tracker is disposed before screen
            // updating is restored.
            try
            {
                EndScreenUpdate(false);
            }
            catch
            {
                // AutoReset keeps the timer firing every second until timer_Elapsed sees
                // EndScreenUpdate succeed and disables it.
                System.Timers.Timer timer = new System.Timers.Timer(1000);
                timer.Elapsed += timer_Elapsed;
                timer.AutoReset = true;
                timer.Enabled = true;
            }

            // The change handler runs once with no range, so the freshly written sheet is
            // processed.
            m_workSheet_Change(null);
        }

        /// <summary>
        /// This handler runs on a thread-pool thread, since no SynchronizingObject is set. A failed
        /// attempt leaves the timer enabled for the next tick.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            bool success = true;
            try
            {
                EndScreenUpdate(false);
            }
            catch
            {
                success = false;
            }
            if (success)
            {
                System.Timers.Timer timer = (System.Timers.Timer)sender;
                timer.Enabled = false;
                timer.AutoReset = false;
            }
        }
    }
}
