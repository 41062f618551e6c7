/*
 * Writes values into worksheet cells and checks that the worksheet holds the named cells the
 * document's Excel variables need. SetValue writes to a cell addressed by row text plus column
 * number, unless a cell already carries the requested name, in which case it swaps that cell with
 * the target. IsValid checks each qualifying variable against m_workSheet, which both methods use.
 */
using System;
using System.Collections.Generic;
using SpaceClaim.Api.V251;
using System.Windows.Forms.Design;
using SelsaTo.Wrappers.V1;
using System.Web;
using System.Windows.Interop;

namespace SelsaTo
{
    public partial class ExcelApplication
    {     
        void SetValue(string row, int column, dynamic value, string? shortCutName = null, List<string>? namesToRemove = null, bool overrideOld = false)
        { 
            // The address is the row text followed by the column number, e.g. row "B" and column 3
            // give "B3".
            string index = row + column;

            dynamic range = ExecuteExcelCommand(() => m_workSheet.Range[index]);
            if (value is double)
            {                
                // Infinite doubles are replaced by double.MaxValue or double.MinValue before they
                // are written.
                if(double.IsPositiveInfinity(value)) 
                    value = double.MaxValue;
                else
                if (double.IsNegativeInfinity(value)) 
                    value = double.MinValue;
            }
            
            dynamic namedCell = null;
            // The named range is looked up only when HasIndex reports the name; otherwise
            // namedCell stays null.
            if (HasIndex(shortCutName))
                namedCell = ExecuteExcelCommand(() => m_workSheet.Range[shortCutName]);
            
            if (namedCell == null)
            {
                range = ExecuteExcelCommand(() => m_workSheet.Range[index]);
                // The value is written as a one-by-one array into Value2.
                ExecuteExcelCommand(() => range.Value2 = new object[,] { { value } }, 10);
                if (shortCutName is not null)
                {
                    ExecuteExcelCommand(() => range.Name = shortCutName, 10);
                }
            }
            else
            {
                // When the name already exists, the named cell and the target cell are switched
                // through SwitchCells and the new value is not written.
                SwitchCells(namedCell.Address, range.Address);
            }
         
            // The handled name is taken out of namesToRemove.
            if (shortCutName is not null && namesToRemove is not null)
                namesToRemove.Remove(shortCutName);            
        }

        public bool IsValid()
        {
            var objects = StructureUtils.LoadDynamicsObjects(m_sim.Document);

            foreach (var ExcelVariableContainer in objects.Excel.Variables)
            {                
                if (ExcelVariableContainer.IsCompleteAndValid() == true &&
                    ExcelVariableContainer.Direction != ExcelWrapper.Direction.UNDEFINED)
                {
                    // Each complete variable with a direction needs both a "Name" and a "Value"
                    // cell named from its unique ID.
                    if (HasIndex(ExcelVariableContainer.GetUniqueID() + "Name") == false ||
                        HasIndex(ExcelVariableContainer.GetUniqueID() + "Value") == false)
                    {
                        return false;
                    }
                    // Only FROM_DOCUMENT variables have their cell value checked; REAL values must
                    // be doubles.
                    if (ExcelVariableContainer.Direction == ExcelWrapper.Direction.FROM_DOCUMENT)
                    {
                        if (ExcelVariableContainer.ValueType == ExcelWrapper.ValueType.REAL)
                        {
                            if (m_workSheet.Range[ExcelVariableContainer.GetUniqueID() + "Value"].Value2 is double)
                                continue;
                            return false;
                        }
                        if (ExcelVariableContainer.ValueType == ExcelWrapper.ValueType.BOOLEAN)
                        {
                            object value = m_workSheet.Range[ExcelVariableContainer.GetUniqueID() + "Value"].Value2;
                            // A BOOLEAN cell passes as a bool or as a string that bool.TryParse
                            // accepts, such as "True".
                            if (value is not bool)
                            {
                                if(value is string == false)
                                {
                                    return false;
                                }                                
                                if (bool.TryParse(value as string, out bool parsedBool) == false)
                                {
                                    return false;
                                }
                            }
                                
                        }
                            
                    }                  
                }
            }
            // Also reached when no variable qualifies for checking.
            return true;
        }
    }
}
