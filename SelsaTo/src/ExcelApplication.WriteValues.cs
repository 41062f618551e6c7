/*
 * Copies simulation values into Excel worksheet cells. It loads the Excel variables from the
 * simulation document and skips any that are incomplete, invalid or not directed TO_DOCUMENT. For
 * each remaining variable, it picks a getter callable from the simulation data by value type
 * (boolean or real) and by the wrapped object's type (rigid body, constraint or simulation). It
 * calls that getter and writes the result to the range named by the variable's Excel index. When
 * m_allowScreenUpdate is false, the whole loop is bracketed by InitScreenUpdate(false) and
 * EndScreenUpdate(false).
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using agxCallable;
using SelsaTo.Wrappers.V1;

namespace SelsaTo
{
    public partial class ExcelApplication
    {
        public void WriteValues()
        {
            // The flag is taken once, before the loop, so EndScreenUpdate is called only in the
            // cases where InitScreenUpdate was.
            bool initScreenUpdate = !m_allowScreenUpdate;
            if (initScreenUpdate)
                InitScreenUpdate(false);
            SimulationData sd = m_sim.SimulationData;
            IEnumerable<SelsaTo.Wrappers.V1.IExcelVariable> variables =
                StructureUtils.LoadDynamicsObjects(m_sim.Document).Excel.Variables;
            foreach (SelsaTo.Wrappers.V1.IExcelVariable excelVariable in variables)
            {
                // Value types other than BOOLEAN and REAL match neither branch below, so those
                // variables write nothing.
                if (!excelVariable.IsCompleteAndValid() || excelVariable.Direction != ExcelWrapper.Direction.TO_DOCUMENT)
                    continue;
                if (excelVariable.ValueType == ExcelWrapper.ValueType.BOOLEAN)
                {
                    // An object type other than these three wrappers matches no branch, so that
                    // variable writes no cell.
                    if (excelVariable.Object.Type ==
                        SpaceClaim.Api.V251.CustomWrapper<RigidBodyWrapper>
                            .Type)
                    {
                        RigidBodyBoolGetCallable callable = sd.GetCallableRigidBodyGetBool(excelVariable);
                        // The cell name is read into a local so the delegate captures a plain
                        // string rather than the variable.
                        var i = excelVariable.ExcelIndex.Name;
                        // The getter runs here, outside the delegate, so only the cell assignment
                        // runs inside ExecuteExcelCommand.
                        bool value = callable.makeCall();


                        // Value2 assigns the raw value without Excel's currency or date
                        // conversion.
                        ExecuteExcelCommand(() => { m_workSheet.Range[i].Value2 = value; }, 10);
                    }
                    else if (excelVariable.Object.Type ==
                             SpaceClaim.Api.V251.CustomWrapper<ConstraintWrapper>.Type)
                    {
                        ConstraintBoolGetCallable callable = sd.GetCallableConstraintGetBool(excelVariable);
                        var i = excelVariable.ExcelIndex.Name;
                        bool value = callable.makeCall();
                        ExecuteExcelCommand(() => { m_workSheet.Range[i].Value2 = value; }, 10);
                    }
                    else if (excelVariable.Object.Type ==
                             SpaceClaim.Api.V251.CustomWrapper<SimulationWrapper>.Type)
                    {
                        SimulationBoolGetCallable callable = sd.GetCallableSimulationGetBool(excelVariable);
                        var i = excelVariable.ExcelIndex.Name;
                        bool value = callable.makeCall();
                        ExecuteExcelCommand(() => { m_workSheet.Range[i].Value2 = value; }, 10);
                    }
                    
                }
                else if (excelVariable.ValueType == ExcelWrapper.ValueType.REAL)
                {
                    // Same dispatch as the boolean branch, using the double getters.
                    if (excelVariable.Object.Type ==
                        SpaceClaim.Api.V251.CustomWrapper<RigidBodyWrapper>
                            .Type)
                    {
                        RigidBodyDoubleGetCallable callable = sd.GetCallableRigidBodyGetDouble(excelVariable);
                        var i = excelVariable.ExcelIndex.Name;
                        double value = callable.makeCall();
                        ExecuteExcelCommand(() => { m_workSheet.Range[i].Value2 = value; }, 10);
                    }
                    else if (excelVariable.Object.Type ==
                             SpaceClaim.Api.V251.CustomWrapper<ConstraintWrapper>.Type)
                    {
                        ConstraintDoubleGetCallable callable = sd.GetCallableConstraintGetDouble(excelVariable);
                        var i = excelVariable.ExcelIndex.Name;
                        double value = callable.makeCall();
                        ExecuteExcelCommand(() => { m_workSheet.Range[i].Value2 = value; }, 10);
                    }
                    else if (excelVariable.Object.Type ==
                             SpaceClaim.Api.V251.CustomWrapper<SimulationWrapper>.Type)
                    {
                        SimulationDoubleGetCallable callable = sd.GetCallableSimulationGetDouble(excelVariable);
                        var i = excelVariable.ExcelIndex.Name;
                        double value = callable.makeCall();
                        ExecuteExcelCommand(() => { m_workSheet.Range[i].Value2 = value; }, 10);
                    }
                    
                }
            }
            if (initScreenUpdate)
                EndScreenUpdate(false);
        }
        
    }
}
