using System;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Modeler;

namespace SelsaTo
{
	public enum LogLevel
	{
		Silent,
		Spam,
		Info,
		Warning,
		Errror
	}

	static class Logger
	{
		static private object s_lock = new object();
		static private bool s_hasAgxLogger = false;

		static public bool ShouldPrint(LogLevel level)
		{
			if (LogLevel.Silent == level)
				return false;
			return true;
		}

		static private int m_indentation = 0;
		static private string Prefix(Document document)
		{
			string agxPath = "";
			if (document.IsValid() && document.MainPart != null)
			{
				agxPath = ", " + document.MainPart.DisplayName;
				try
				{
					if (document.MainPartDisplaysFileName)
						agxPath += ".scdoc";
				}
				catch (InvalidCastException)
				{
            agxPath += ". SelsaTo.Logger.Prefix(document): InvalidCastException in document.MainPartDisplaysFileName";
				}
			}


			string s = (true == true) ? "[C#" + agxPath + "]:  " : "";
			if (m_indentation < 0)
				m_indentation = 0;

			if (m_indentation == 0)
				return s;

			for (int i = 0; i < m_indentation; ++i)
				s += "    ";
			return s;
		}

		static public string SafeFormat(string format, params object[] args)
		{
			try
			{
				return String.Format(format, args);
			}
			catch (Exception)
			{
            }

            try {
				return string.Format("[Bad format] \"{0}\", args: {1}", format, string.Join(", ", args));
			}
			catch (Exception)
			{
                return "[Bad format] " + format;
			}
		}


		static private bool OpenLogFile(string path)
		{
			bool open_status = agx.Logger.instance().openLogfile(path, false, true);
			agx.Logger.instance().setLogNotifyLevel(agx.Notify.NotifyLevel.NOTIFY_WARNING);

			string actual_name = agx.Logger.instance().getLogFilename();

			return open_status && System.IO.File.Exists(actual_name);
		}
		static public void Init(string docPath)
		{
			bool open_status = OpenLogFile(docPath + @"\log files\DraneMex.log");
			if (open_status == false)
			{
				open_status = OpenLogFile(System.IO.Path.GetTempPath() + @"\AlgoryxMomentum.log");
			}

			if (open_status)
			{
				s_hasAgxLogger = true;
				var header = "DraneMex, version 2.9.5, serialization " + VersionUtils.CURRENT_SERIALIZATION.ToString() + ", build date " + VersionUtils.BUILD_DATE;
#if DEBUG
				header += " (DEBUG)";
#else
                header += " (RELEASE)";
#endif
				Info(null, header);
				BigBreak(null, "");
			}
		}
		static public void BigBreak(Document document, string format, params object[] args)
		{
			if (s_hasAgxLogger)
			{
				lock (s_lock)
				{
					agx.Logger.instance().info("\n");
					agx.Logger.instance().info(Prefix(document) + "-------------------------------------------------------------------- " + SafeFormat(format, args) + "\n");
					agx.Logger.instance().info("\n");
				}
			}
		}
		// The controller overloads take the controller as an in parameter, so a null context binds to the Document overload.
		static public void BigBreak(in SimulationController controller, string format, params object[] args)
		{
			BigBreak(controller?.Document, format, args);
		}


		static public void Log(Document document, LogLevel logLevel, string format, params object[] args)
		{
			switch (logLevel)
			{
				case LogLevel.Silent: break;
				case LogLevel.Spam: Spam(document, format, args); break;
				case LogLevel.Info: Info(document, format, args); break;
				case LogLevel.Warning: Warning(document, format, args); break;
				case LogLevel.Errror: Error(document, format, args); break;
			}
		}
		static public void Log(in SimulationController controller, LogLevel logLevel, string format, params object[] args)
		{
			Log(controller?.Document, logLevel, format, args);
		}


		static public void Spam(Document document, string format, params object[] args)
		{
			if (ShouldPrint(LogLevel.Spam))
			{
				string msg = SafeFormat(format, args);
				lock (s_lock)
				{
					using (new RegisterThread())
					{
						if (s_hasAgxLogger)
							agx.Logger.instance().info(Prefix(document) + msg + "\n");
					}
				}
			}
		}
		static public void Spam(in SimulationController controller, string format, params object[] args)
		{
			Spam(controller?.Document, format, args);
		}

		static public void Info(Document document, string format, params object[] args)
		{
			string msg = SafeFormat(format, args);
			lock (s_lock)
			{
				using (new RegisterThread())
				{
					if (s_hasAgxLogger)
						agx.Logger.instance().info(Prefix(document) + msg + "\n");
				}
			}
		}
		static public void Info(in SimulationController controller, string format, params object[] args)
		{
			Info(controller?.Document, format, args);
		}

		/// <summary>
		/// Messages intended for the devs, but not of an error character, can be many.
		/// </summary>
		static public void Warning(Document document, string format, params object[] args)
		{
			string msg = SafeFormat(format, args);
			lock (s_lock)
			{
				using (new RegisterThread())
				{
					if (s_hasAgxLogger)
						agx.Logger.instance().warning(Prefix(document) + msg + "\n");
				}
			}
		}
		/// <summary>
		/// Messages intended for the devs, but not of an error character, can be many.
		/// </summary>
		static public void Warning(in SimulationController controller, string format, params object[] args)
		{
			Warning(controller?.Document, format, args);
		}

		/// <summary>
		/// Messages intended for the devs, of an error character, can be many.
		/// </summary>
		static public void Error(Document document, string format, params object[] args)
		{
			string msg = SafeFormat(format, args);
			lock (s_lock)
			{
				using (new RegisterThread())
				{
					if (s_hasAgxLogger)
						agx.Logger.instance().warning(Prefix(document) + "ERROR: " + msg + "\n");
				}
			}
		}
		/// <summary>
		/// Messages intended for the devs, of an error character, can be many.
		/// </summary>
		static public void Error(in SimulationController controller, string format, params object[] args)
		{
			Error(controller?.Document, format, args);
		}

		/// <summary>
		/// Messages intended for the users that are informative, like imports, failure, writing to file etc.
		/// </summary>
		static public void InfoUser(Document document, string format, params object[] args)
		{
			InfoUser(document, task: null, format: format, args: args);
		}

		/// <summary>
		/// Messages intended for the users that are informative, like imports, failure, writing to file etc.
		/// </summary>
		static public void InfoUser(Document document, Task task, string format, params object[] args)
		{
			string msg = SafeFormat(format, args);
			Info(document, msg);
			SpaceClaim.Api.V251.Application.ReportStatus(msg, StatusMessageType.Information, task);
		}
		/// <summary>
		/// Messages intended for the users that are informative, like imports, failure, writing to file etc.
		/// </summary>
		static public void InfoUser(in SimulationController controller, string format, params object[] args)
		{
			InfoUser(controller?.Document, format, args);
		}

		/// <summary>
		/// Messages intended for the users that are warnings but no error, like if not lost data.
		/// </summary>
		static public void WarnUser(Document document, string format, params object[] args)
		{
			string msg = SafeFormat(format, args);
			Warning(document, msg);
			SpaceClaim.Api.V251.Application.ReportStatus(msg, StatusMessageType.Warning, null);
		}
		/// <summary>
		/// Messages intended for the users that are warnings but no error, like if not lost data.
		/// </summary>
		static public void WarnUser(in SimulationController controller, string format, params object[] args)
		{
			WarnUser(controller?.Document, format, args);
		}

		/// <summary>
		/// Messages intended for the users that are warnings but lost data, missing file etc.
		/// </summary>
		static public void ErrorUser(Document document, string format, params object[] args)
		{
			ErrorUser(document, task: null, format: format, args: args);
		}

		/// <summary>
		/// Messages intended for the users that are warnings but lost data, missing file etc.
		/// </summary>
		static public void ErrorUser(Document document, Task task, string format, params object[] args)
		{
			string msg = SafeFormat(format, args);
			Error(document, msg);

			SpaceClaim.Api.V251.Application.ReportStatus(msg, StatusMessageType.Error, task);
		}

		/// <summary>
		/// Messages intended for the users that are warnings but lost data, missing file etc.
		/// </summary>
		static public void ErrorUser(in SimulationController controller, string format, params object[] args)
		{
			ErrorUser(controller?.Document, format, args);
		}
		/// <summary>
		/// Messages intended for the users that are warnings but lost data, missing file etc.
		/// </summary>
		static public void ErrorUser(in SimulationController controller, Task task, string format, params object[] args)
		{
			ErrorUser(controller?.Document, task, format, args);
		}

		static public void ShowErrorPopup(Document document, string msg, string caption)
		{
			// Can't use SimulationController.ActiveSimulationOrNull here since an error may come before
			// setting up m_activeSimulationController.
			Error(document, msg);
			if (!SelsaToPlugin.NoPopups)
				MessageBox.Show(msg, caption, MessageBoxButtons.OK);
		}
		static public void ShowErrorPopup(in SimulationController controller, string msg, string caption) {
			ShowErrorPopup(controller?.Document, msg, caption);
		}

		static public void BeginScope(Document document, string name)
		{
			lock (s_lock)
			{
				Info(document, "< {0} >", name);
				m_indentation++;
			}
		}
		static public void EndScope(Document document, string name, long ellapsed_ms)
		{
			lock (s_lock)
			{
				m_indentation--;
				Info(document, "</{0} > - {1} ms", name, ellapsed_ms);
			}
		}

		public class RegisterThread : IDisposable
		{
			private bool m_shouldUnregister;
			public RegisterThread()
			{
				if (agx.Thread.getCurrentThread() == null)
				{
					m_shouldUnregister = true;
					agx.Thread.registerAsAgxThread();
				}
			}
			public void Dispose()
			{
				if (m_shouldUnregister)
					agx.Thread.unregisterAsAgxThread();
			}
		}
	}

	public class ScopeLogger : IDisposable
	{
		private LogLevel m_level;

		private Stopwatch m_sw;
		private string m_name;
		private Document m_document;

		public ScopeLogger(Document document, LogLevel level, string format, params object[] args)
		{
			m_level = level;
			if (Logger.ShouldPrint(m_level))
			{
				m_name = Logger.SafeFormat(format, args);
				m_document = document;
				Logger.BeginScope(m_document, m_name);

				m_sw = new Stopwatch();
				m_sw.Start();
			}
		}
		public ScopeLogger(Document document, string format, params object[] args) : this(document, LogLevel.Info, format, args) { }
		public ScopeLogger(in SimulationController controller, LogLevel level, string format, params object[] args) : this(controller?.Document, level, format, args) { }
		public ScopeLogger(in SimulationController controller, string format, params object[] args) : this(controller, LogLevel.Info, format, args) { }

		public void Dispose()
		{
			if (Logger.ShouldPrint(m_level))
			{
				Logger.EndScope(m_document, m_name, m_sw.ElapsedMilliseconds);
			}
		}
	}

	public class TimedLog : IDisposable
	{
		private LogLevel m_level;

		private Stopwatch m_sw;
		private string m_name;
		private Document m_document;

		public TimedLog(Document document, LogLevel level, string format, params object[] args)
		{
			m_level = level;
			if (Logger.ShouldPrint(m_level))
			{
				m_name = Logger.SafeFormat(format, args);
				m_document = document;

				m_sw = new Stopwatch();
				m_sw.Start();
			}
		}
		public TimedLog(Document document, string format, params object[] args) : this(document, LogLevel.Info, format, args) { }
		public TimedLog(in SimulationController controller, LogLevel level, string format, params object[] args) : this(controller?.Document, level, format, args) { }
		public TimedLog(in SimulationController controller, string format, params object[] args) : this(controller, LogLevel.Info, format, args) { }

		public void Dispose()
		{
			if (Logger.ShouldPrint(m_level))
			{
				m_sw.Stop();
				Logger.Info(m_document, "{0} - {1} ms", m_name, m_sw.ElapsedMilliseconds);
			}
		}
	}
}
