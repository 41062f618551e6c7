/*
 * Tracks the external simulation viewer processes launched from the host application, and manages
 * the floating license around them. AgxProcessManager is a singleton reached through Instance.
 * CreateAndLaunchExternalAgxProcess first checks network seats and may close the license, then
 * starts the viewer, wraps it in an AgxExternalProcess and records it in a shared list.
 * DoAgxComplete reopens the license only if that check closed it; the
 * hadAvailableLicenseNetworkSession flag links the two calls. Each AgxExternalProcess holds a
 * System.Diagnostics.Process that it can probe, kill or retitle.
 */
using SelsaTo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Process = System.Diagnostics.Process;

namespace SelsaTo
{
  public class AgxProcessManager
  {
    private static AgxProcessManager m_instance = new AgxProcessManager();
    private List<AgxProcess> m_agxProcesses;

    /// <summary>
    /// False only between a CheckSessionSeats call that closed the license and the next
    /// DoAgxComplete. It starts as false, so a DoAgxComplete before any launch also queues a
    /// refresh.
    /// </summary>
    private bool hadAvailableLicenseNetworkSession;

    private AgxProcessManager()
    {
      m_agxProcesses = new List<AgxProcess>();
    }

    /// <summary>
    /// The info argument is not used. The flag is set before the refresh is queued, so repeated
    /// completions queue one refresh until the next seat check clears the flag again.
    /// </summary>
    public void DoAgxComplete(IAgxProcessInfo info)
    {
      if (!this.hadAvailableLicenseNetworkSession)
      {
        this.hadAvailableLicenseNetworkSession = true;
        SpaceClaimUtils.BeginInvoke(new Action(() =>
        {
          Logger.InfoUser(null, "Reconnecting DraneMex floating license.");
          LicenseControl.Refresh();
        }));
      }
    }

    /// <summary>
    /// A conflict needs both sessions to be in JOURNALRECORD state with equal JournalPath values.
    /// Any other combination, or an empty list, gives NOCONFLICT.
    /// </summary>
    public AgxConflictCode SessionWillConflict(IAgxProcessInfo info)
    {
      foreach (AgxProcess proc in m_agxProcesses)
      {
        if (info.State == AgxJournalState.JOURNALRECORD && proc.ProcessInfo.State == AgxJournalState.JOURNALRECORD &&
            proc.ProcessInfo.JournalPath == info.JournalPath)
        {
          return AgxConflictCode.WRITETOSAME;
        }
      }
      return AgxConflictCode.NOCONFLICT;
    }

    /// <summary>
    /// Seats are checked before the viewer starts, so the license is released first when no network
    /// seat is free. The wrapper is added only if no tracked entry holds the same Process object,
    /// and it is returned either way.
    /// </summary>
    public AgxProcess CreateAndLaunchExternalAgxProcess(AgxExternalProcessInfo info)
    {
      CheckSessionSeats();
      var sprocess = AgxViewerUtils.CreateAndLaunchAgxExternalViewerFromInfo(info);
      var process = AgxExternalProcess.Create(info, sprocess);
      if(GetAgxViewerProcessFromSysProcess(sprocess) == null)
        m_agxProcesses.Add(process);
      return process;
    }

    private void CheckSessionSeats()
    {
      this.hadAvailableLicenseNetworkSession = true;
      // Only a floating LaaS license with fewer than one free network seat is closed; otherwise
      // the flag stays true.
      if (LicenseControl.IsFloating && LicenseControl.IsLaasLicense && LicenseControlLaaS.GetAvailableNetworkAvailableSeats() < 1)
      {
        this.hadAvailableLicenseNetworkSession = false;
        Logger.WarnUser(null, "Deactivating DraneMex floating license in SpaceClaim to run an external simulation.");
        LicenseControl.Close();
      }
    }

    public void CloseAllActiveProcesses()
    {
      // Each process is shut down and then removed from m_agxProcesses, so First() returns the
      // next entry on every pass.
      while (m_agxProcesses.Count > 0)
      {
        var proc = m_agxProcesses.First();
        proc.ShutDown();
        m_agxProcesses.Remove(proc);
      }

      if (m_agxProcesses.Count > 0)
        Logger.Error(null, "All active processes should be closed! There are still some remaining");
    }

    public static AgxProcessManager Instance { get { return m_instance; } }

    /// <summary>
    /// Matches the Process object by reference, not by id; returns null on no match or an empty
    /// list.
    /// </summary>
    public AgxExternalProcess GetAgxViewerProcessFromSysProcess(Process process)
    {
      AgxExternalProcess processWithId = null;
      foreach (var p in m_agxProcesses)
      {
        if (p is AgxExternalProcess && ((AgxExternalProcess)p).SystemProcess == process)
        {
          processWithId = ((AgxExternalProcess)p);
          break;
        }
      }
      return processWithId;
    }

    public List<AgxProcess> GetActiveAgXProcesses()
    {
      // Returns the manager's own list, so caller edits change what the close and conflict logic
      // see.
      return m_agxProcesses;
    }
  }

  public abstract class AgxProcess
  {
    protected IAgxProcessInfo m_ProcessInfo;

    public IAgxProcessInfo ProcessInfo { get { return m_ProcessInfo; } }

    public abstract bool IsRunning();

    public abstract void ShutDown();

    protected AgxProcess()
    {
    }
  }

  public class AgxExternalProcess : AgxProcess
  {
    public const string AGX_VIEWER_EXE_NAME = "agxViewer";
    public const string AGX_JOURNAL_VIEWER_EXE_NAME = "JournalViewer";

    protected Process m_systemProcess;

    public Process SystemProcess { get { return m_systemProcess; } }

    protected AgxExternalProcess()
    {
    }

    public static AgxExternalProcess Create(AgxExternalProcessInfo processInfo, Process sprocess)
    {
      var process = new AgxExternalProcess();

      process.m_systemProcess = sprocess;
      process.m_ProcessInfo = processInfo;
      // A null or empty title leaves the viewer's own window title untouched.
      if (!string.IsNullOrEmpty(processInfo.SimulationTitle))
      {
        SetMainWindowTitle(processInfo, sprocess);
      }
      return process;
    }

    private static void SetMainWindowTitle(AgxExternalProcessInfo processInfo, Process sprocess)
    {
      // Runs on a background thread so that the caller isn't blocked. After the 300 ms wait, a
      // zero MainWindowHandle means the title is skipped with no retry, and any exception is
      // swallowed.
      new System.Threading.Thread(() =>
      {
        System.Threading.Thread.Sleep(300);
        try
        {
          var windowHandle = sprocess.MainWindowHandle;
          if (windowHandle != IntPtr.Zero)
          {
            Unmanaged.SetWindowText(windowHandle, processInfo.SimulationTitle);
          }
        }
        catch (Exception)
        {
        }
      })
      { IsBackground = true }.Start();
    }

    /// <summary>
    /// Throws when no system process is held. GetProcessById throws ArgumentException when no
    /// process has that id, and this is reported as false.
    /// </summary>
    public sealed override bool IsRunning()
    {
      if (m_systemProcess == null)
        throw new ArgumentNullException("process");

      try
      {
        Process.GetProcessById(m_systemProcess.Id);
      }
      catch (ArgumentException)
      {
        return false;
      }

      return true;
    }

    public sealed override void ShutDown()
    {
      // Kill can still fail if the process exits or refuses termination in between; each failure
      // is logged, not rethrown.
      if (m_systemProcess != null && !m_systemProcess.HasExited)
      {
        try
        {
          m_systemProcess.Kill();
        }
        catch (System.ComponentModel.Win32Exception)
        {
          Logger.Error(null, "The process is terminating or could not be terminated.");
        }
        catch (InvalidOperationException)
        {
          Logger.Error(null, "The process has already exited.");
        }
        catch (Exception e)
        {
          Logger.ErrorUser(null, "{0} Exception caught.", e);
        }
      }
    }

    private static class Unmanaged
    {
      [DllImport("user32.dll", CharSet = CharSet.Unicode)]
      public static extern int SetWindowText(IntPtr hWnd, string windowName);
    }
  }
}
