/*
 * Brackets a batch of Excel automation. InitScreenUpdate turns off the status bar, events and,
 * optionally, screen updating, protects the sheet and changes the calculation and selection modes;
 * EndScreenUpdate reverses each setting, so call them as a pair. MoveOutOfTheWay cuts columns A to
 * C to a distant cell.
 */
using System;

namespace SelsaTo
{
    public partial class ExcelApplication
    {
        private void InitScreenUpdate(bool updateScreen)
        {
            // Screen updating is changed only when the caller does not want the screen updated,
            // and EndScreenUpdate tests the same flag, so pass the same value to both methods.
            if (!updateScreen)
            {
                ExecuteExcelCommand( () => m_applicationDocument.ScreenUpdating = false, 10 );
            }

            ExecuteExcelCommand( () => m_applicationDocument.DisplayStatusBar = false, 10 );
            ExecuteExcelCommand( () => m_applicationDocument.EnableEvents = false, 10 );
            ExecuteExcelCommand( () => m_workSheet.Protect( "Password", Type.Missing, true, Type.Missing, true ), 10 );
            ExecuteExcelCommand( () => m_applicationDocument.Calculation = -4135, 10 );
            ExecuteExcelCommand( () => m_workSheet.EnableSelection = -4142, 10 );

            // m_allowScreenUpdate is true only between InitScreenUpdate and EndScreenUpdate.
            m_allowScreenUpdate = true;
        }

        private void EndScreenUpdate(bool updateScreen)
        {
            if( !updateScreen )
            {
                ExecuteExcelCommand( () => m_applicationDocument.ScreenUpdating = true, 10 );
            }

            ExecuteExcelCommand( () => m_applicationDocument.DisplayStatusBar = true, 10 );
            ExecuteExcelCommand( () => m_applicationDocument.EnableEvents = true, 10 );
            ExecuteExcelCommand( () => m_workSheet.Unprotect( "Password" ), 10 );
            ExecuteExcelCommand( () => m_applicationDocument.Calculation = -4105, 10 );
            ExecuteExcelCommand( () => m_workSheet.EnableSelection = 0, 10 );

            m_allowScreenUpdate = false;
        }

        private void MoveOutOfTheWay()
        {
            var range = ExecuteExcelCommand( () => m_workSheet.UsedRange );
            // A negative m_lastNumRows falls back to the used range's row count, so 50 used rows
            // gives the range A1:C50.
            int rows = m_lastNumRows < 0 ? ExecuteExcelCommand( () => range.Rows.Count ) : m_lastNumRows;
            var rangeToSelect = $"A1:C{rows}";
            var itemsRange = ExecuteExcelCommand( () => m_workSheet.Range[rangeToSelect] );
            var toPosition = ExecuteExcelCommand( () => m_workSheet.Range["ZZ2601"] );
            ExecuteExcelCommand( () => itemsRange.Cut( toPosition ), 10 );
        }
    }
}
