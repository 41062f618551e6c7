using SpaceClaim.Api.V251;

namespace SelsaTo.Wrappers.V1
{
    /// <summary>
    /// One variable of an Excel coupling: which object and call string it reads or writes, in
    /// which direction, and at which index of the worksheet.
    /// </summary>
    public interface IExcelVariable
    {
        string Name { get; set; }

        string CallString { get; set; }

        /// <summary>
        /// The simulation object the call string is evaluated on.
        /// </summary>
        ICustomObject Object { get; set; }

        ExcelWrapper.Direction Direction { get; set; }

        ExcelWrapper.ValueType ValueType { get; set; }

        ExcelWrapper.ExcelIndex ExcelIndex { get; set; }

        /// <summary>
        /// Writes the value even when it did not change.
        /// </summary>
        bool ForceOutput { get; set; }

        /// <summary>
        /// Position of the variable in its Excel wrapper.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Identifier derived from the name, used as the worksheet key.
        /// </summary>
        string GetUniqueID();

        /// <summary>
        /// True when every part of the variable is set and its object still exists.
        /// </summary>
        bool IsCompleteAndValid();
    }
}
