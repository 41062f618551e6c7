using Xilium.CefGlue;

namespace SelsaTo
{
    /// <summary>
    /// The embedded browser application of the plot tab. It is handed to the browser runtime for
    /// the main process and for every browser subprocess, so both use the runtime's default
    /// handlers.
    /// </summary>
    public class PlotApp : CefApp
    {
    }
}
