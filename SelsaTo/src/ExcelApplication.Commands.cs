/*
 * Resets a running simulation when the worksheet is edited, and retries late-bound Excel calls
 * until they succeed. The two ExecuteExcelCommand overloads run a call in a loop, sleeping 100 ms
 * after each exception. SwitchCells uses them for every range lookup and cut, and HasIndex checks
 * whether an address or name resolves on the sheet.
 */
using System;
using System.Threading;

namespace SelsaTo
{
    public partial class ExcelApplication
    {
        private void m_workSheet_Change(dynamic Target)
        {
            // Reacts only when the structure has synced, a simulation is running and the document
            // is visible; otherwise edits are ignored.
            if (m_sim.HasStructureSynced && m_sim.IsSimulating && m_applicationDocument.Visible)
            {
                Logger.InfoUser(null, Properties.Resources.ExcelChangedText);
                m_sim.JumpToFrame(0, false);
                m_sim.DestroySimulation();
            }
        }

        ~ExcelApplication()
        {
        }

        /// <summary>
        /// With the default of 10, nine failures are absorbed with about 900 ms of sleep in total,
        /// and the tenth rethrows the exception.
        /// </summary>
        static void ExecuteExcelCommand(Action action, int numberOfFailsAllowed = 10)
        {
            bool ContinueLoop = false;
            int NumberOfFails = 0;
            do
            {
                try
                {
                    action.Invoke();
                    ContinueLoop = false;
                }
                catch (Exception FF)
                {
                    ContinueLoop = true;
                    NumberOfFails++;
                    if (NumberOfFails >= numberOfFailsAllowed)
                        throw FF;
                    Thread.Sleep(100);
                }
            } while (ContinueLoop);

        }

        /// <summary>
        /// Has no failure limit: it loops until the function returns without throwing, then yields
        /// its result.
        /// </summary>
        static dynamic ExecuteExcelCommand(Func<object> function)
        {
            object Result = null;
            bool ContinueLoop = false;
            do
            {
                try
                {
                    Result = function.Invoke();
                    ContinueLoop = false;
                }
                catch (Exception)
                {
                    ContinueLoop = true;
                    Thread.Sleep(100);
                }
            } while (ContinueLoop);
            return Result;
        }

        bool HasIndex(string shortCutName)
        {
            try
            {
                // Any exception while resolving the address, such as a malformed name, gives
                // false.
                return m_workSheet.Range[shortCutName] != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
        void SwitchCells(string fromAddress, string toAddress)
        {
            // Swaps contents in three cuts through the scratch cell ZZ2600: from to scratch, to to
            // from, then scratch to to.
            dynamic middleRange = ExecuteExcelCommand(() => { return m_workSheet.Range["ZZ2600"]; }); 
            dynamic fromRange = ExecuteExcelCommand(() => { return m_workSheet.Range[fromAddress]; });
            dynamic toRange = ExecuteExcelCommand(() => { return m_workSheet.Range[toAddress]; });
            ExecuteExcelCommand(() => { fromRange.Cut(middleRange); }); 
            // Ranges are looked up again by address after each cut, so the next cut targets the
            // intended address.
            fromRange = ExecuteExcelCommand(() => { return m_workSheet.Range[fromAddress]; }); 
            ExecuteExcelCommand(() => { toRange.Cut(fromRange); }); // cuts out from the sheet.. 
            middleRange = ExecuteExcelCommand(() => { return m_workSheet.Range["ZZ2600"]; }); // in case m_workSheet has changed. 
            toRange = ExecuteExcelCommand(() => { return m_workSheet.Range[toAddress]; }); 
            ExecuteExcelCommand(() => { middleRange.Cut(toRange); }); // cuts out from the sheet.. 
        }
    }
}
