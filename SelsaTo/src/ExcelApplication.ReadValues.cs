/*
 * Pulls values from an open Excel worksheet into the running simulation for every variable that
 * the document marks as flowing from the document. It recalculates the sheet, then walks the
 * variables loaded from the document's Excel description. It picks a typed setter from the
 * simulation data by value type (boolean or real) and owner type (rigid body, constraint or
 * simulation). It then reads the cell at the variable's named range and converts the cell's value
 * before passing it on. A value that cannot be converted is skipped without any error or call.
 */
using SelsaTo.Wrappers.V1;
using System;
using System.Windows;

namespace SelsaTo
{
    /// <summary>
    /// A class for interaction with an excelsheet based on the communication portocol defined in SelsaTo.
    /// SelsaTo applications communicate with open excel applications through an open macro through the use of rudimentary macro calls and named ranges in the excel worksheet.
    /// </summary>
    public partial class ExcelApplication
    {
        /// <summary>
        /// 1. We recalculate the worksheet.
        /// 2. We read the values at the named ranges of the variables that come from the document.
        /// 3. We store these values in the simulation.
        /// </summary>
        public void ReadValues()
        {
            // The simulation data supplies the callable setters that write each value into the
            // simulation.
            var simData = m_sim.SimulationData;
            // The variable definitions come from the Excel part of the dynamics objects stored in
            // the simulation's document.
            var excelObject = StructureUtils.LoadDynamicsObjects(m_sim.Document).Excel;

            // Recalculation must run before any read, otherwise formula cells would still hold
            // results from before the latest inputs.
            m_workSheet.Calculate();

            foreach (var variable in excelObject.Variables)
            {
                // Only complete, valid variables whose direction is FROM_DOCUMENT are read here. A
                // variable whose value type is neither BOOLEAN nor REAL falls through both
                // branches below and is ignored.
                if (!variable.IsCompleteAndValid() || variable.Direction != ExcelWrapper.Direction.FROM_DOCUMENT) continue;
                if (variable.ValueType == ExcelWrapper.ValueType.BOOLEAN)
                {
                    // Owner types other than rigid body, constraint or simulation match no branch,
                    // so their variables are skipped.
                    if (variable.Object.Type == SpaceClaim.Api.V251.CustomWrapper<RigidBodyWrapper>.Type)
                    {
                        // The setter is fetched before the cell is read, so it is built even when
                        // the cell later yields nothing usable.
                        var setter = simData.GetCallableRigidBodyDistributionBool(variable);

                        // The named range's name is the lookup key into the worksheet, not a cell
                        // address stored in the variable.
                        var excelIndex = variable.ExcelIndex.Name;

                        // Really ugly. I know..
                        var value = ExecuteExcelCommand(() => m_workSheet.Range[excelIndex].Value2);
                        // Value2 gives the raw cell content; an empty cell yields null, which
                        // matches neither type test, so no call is made.
                        if (value is string)
                        {
                            bool temp;
                            // Boolean.TryParse ignores case, so "TRUE" and "false" parse, while
                            // "1" or "yes" fail and are dropped.
                            if (Boolean.TryParse((string)value, out temp))
                            {
                                setter.makeCall(temp);
                            }
                        }
                        else if (value is bool)
                        {
                            // A cell that Excel holds as a real boolean is passed straight
                            // through.
                            setter.makeCall((bool)value);
                        }
                    }
                    else if (variable.Object.Type == SpaceClaim.Api.V251.CustomWrapper<ConstraintWrapper>.Type)
                    {
                        // Same read-and-convert steps as for rigid bodies, but the value goes to a
                        // constraint setter.
                        var setter = simData.GetCallableConstraintSetBool(variable);

                        var excelIndex = variable.ExcelIndex.Name;

                        // Really ugly. I know..
                        var value = ExecuteExcelCommand(() => m_workSheet.Range[excelIndex].Value2);
                        if (value is string)
                        {
                            bool temp;
                            if (Boolean.TryParse((string)value, out temp))
                            {
                                setter.makeCall(temp);
                            }
                        }
                        else if (value is bool)
                        {
                            setter.makeCall((bool)value);
                        }
                    }

                    else if (variable.Object.Type == SpaceClaim.Api.V251.CustomWrapper<SimulationWrapper>.Type)
                    {
                        // Same steps again, this time targeting a simulation-level setter.
                        var setter = simData.GetCallableSimulationSetBool(variable);

                        var excelIndex = variable.ExcelIndex.Name;

                        // Really ugly. I know..
                        var value = ExecuteExcelCommand(() => m_workSheet.Range[excelIndex].Value2);
                        if (value is string)
                        {
                            bool temp;
                            if (Boolean.TryParse((string)value, out temp))
                            {
                                setter.makeCall(temp);
                            }
                        }
                        else if (value is bool)
                        {
                            setter.makeCall((bool)value);
                        }
                    }
                }
                else if (variable.ValueType == ExcelWrapper.ValueType.REAL)
                {
                    if (variable.Object.Type == SpaceClaim.Api.V251.CustomWrapper<RigidBodyWrapper>.Type)
                    {
                        // Real-valued variables use the double variants of the same three setters.
                        var setter = simData.GetCallableRigidBodyDistributionDouble(variable);

                        var excelIndex = variable.ExcelIndex.Name;

                        // Really ugly. I know..
                        var value = ExecuteExcelCommand(() => m_workSheet.Range[excelIndex].Value2);
                        // Text cells are parsed as numbers, such as "2.5" becoming 2.5.
                        if (value is string)
                        {
                            double temp;
                            // Double.TryParse uses the current thread culture, so which decimal
                            // separator is accepted depends on that culture.
                            if (Double.TryParse((string)value, out temp))
                            {
                                setter.makeCall(temp);
                            }
                        }
                        else if (value is double)
                        {
                            // Numeric cells arrive from Value2 as double even when they look like
                            // whole numbers, so a cell showing 4 is passed as 4.0.
                            setter.makeCall((double)value);
                        }
                    }
                    else if (variable.Object.Type == SpaceClaim.Api.V251.CustomWrapper<ConstraintWrapper>.Type)
                    {
                        // Constraint-owned real variables go through the constraint's double
                        // setter.
                        var setter = simData.GetCallableConstraintSetDouble(variable);

                        var excelIndex = variable.ExcelIndex.Name;

                        // Really ugly. I know..
                        var value = ExecuteExcelCommand(() => m_workSheet.Range[excelIndex].Value2);
                        if (value is string)
                        {
                            double temp;
                            if (Double.TryParse((string)value, out temp))
                            {
                                setter.makeCall(temp);
                            }
                        }
                        else if (value is double)
                        {
                            setter.makeCall((double)value);
                        }
                    }

                    else if (variable.Object.Type == SpaceClaim.Api.V251.CustomWrapper<SimulationWrapper>.Type)
                    {
                        // Simulation-owned real variables go through the simulation's double
                        // setter.
                        var setter = simData.GetCallableSimulationSetDouble(variable);

                        var excelIndex = variable.ExcelIndex.Name;

                        // Really ugly. I know..
                        var value = ExecuteExcelCommand(() => m_workSheet.Range[excelIndex].Value2);
                        if (value is string)
                        {
                            double temp;
                            if (Double.TryParse((string)value, out temp))
                            {
                                setter.makeCall(temp);
                            }
                        }
                        else if (value is double)
                        {
                            // A number cell is handed over unchanged; any other content type, such
                            // as an error value, reaches no setter.
                            setter.makeCall((double)value);
                        }
                    }
                }
            }
        }
    }
}
