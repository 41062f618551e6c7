using System;

namespace SelsaTo
{
    /// <summary>
    /// A structure view that can be told to rebuild itself and that reports when it wants a
    /// refresh.
    /// </summary>
    public interface IStructureRefresh
    {
        /// <summary>
        /// Raised when the view asks for its structure to be refreshed.
        /// </summary>
        event EventHandler<StructureRefreshEventArgs> OnRefresh;

        /// <summary>
        /// Rebuilds the view from the current simulation objects.
        /// </summary>
        void RefreshStructure();
    }
}
