/*
 * Windows Forms host for WPF content that copies its own enabled state onto its first native child
 * window and reports a display scale factor taken from the window DPI.
 */
using System;
using System.Runtime.InteropServices;
using SpaceClaim.Api.V251;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

public class DynamicsElementHost : ElementHost
{
    #region GetWindow

    private const uint GW_CHILD = 5;

    [DllImport("user32.dll")]
    private static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

    [DllImport("user32.dll")]
    private static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

    #endregion

    #region GetDpiForWindow

    [DllImport("user32.dll")]
    private static extern int GetDpiForWindow(IntPtr hWnd);

    #endregion

    #region Event Handlers

    protected override void OnEnabledChanged(EventArgs e)
    {
        SynchChildEnableState();

        base.OnEnabledChanged(e);
    }

    #endregion

    #region Utility Methods

    private void SynchChildEnableState()
    {
        IntPtr childHWnd = GetWindow(Handle, GW_CHILD);
        if (childHWnd != IntPtr.Zero)
            EnableWindow(childHWnd, Enabled);
    }

    public float GetDisplayScaleFactor()
    {
        try
        {
            // The DPI is divided by the 96 DPI baseline, so 144 DPI gives 1.5. Any exception from
            // the native call falls back to a factor of 1.
            return GetDpiForWindow(Handle) / (float)96;
        }
        catch
        {
            return 1;
        }
    }
    #endregion
}
