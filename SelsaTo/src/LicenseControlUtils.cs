/*
 * Shared helpers for license handling: a check of the license version against the SDK version, and
 * a logger that both forwards messages and records timestamped lines into a caller-owned list.
 */
using System;
using System.Collections.Generic;
using SelsaTo.Gui;

namespace SelsaTo
{
    internal static class LicenseControlUtils
    {
        // Check that license version matches AgX/SDK version. E.g:
        // licenseVersionNumber = 1.2.3.JJJJMMDD
        // where 1,2,3 is major, minor, diff
        // return - false if not matching eg. license is 1.2.3.20230113. AGX is 1.2.3.20240113 
        public static bool CheckLicenseVersion(string licenseVersionNumber, out string errorMessage)
        {
            errorMessage = "";
            // A license without a version id is accepted.
            if (string.IsNullOrEmpty(licenseVersionNumber))
                return true;

            // The SDK version comes from the Main.Version constants; int.Parse throws if any of
            // them is not a plain integer.
            var sdkMajor = int.Parse(SelsaTo.Gui.Main.Version.MAJOR);
            var sdkMinor = int.Parse(SelsaTo.Gui.Main.Version.MINOR);
            var sdkPatch = int.Parse(SelsaTo.Gui.Main.Version.PATCH);

            // Passes if the runtime accepts the license version for this SDK, or as a special case
            // if the license starts with "1.2" while the SDK is 1.3; for example, a 1.2.x license
            // with a 1.3.x SDK passes through the second clause.
            if (!(agx.Runtime.instance().checkVersion(licenseVersionNumber, sdkMajor, sdkMinor, sdkPatch) || 
                (licenseVersionNumber.Length >= "1.2".Length && licenseVersionNumber.Substring(0, "1.2".Length) == "1.2" && sdkMajor == 1 && sdkMinor == 3)) )
            {
                // The error text combines the version message, the add-key hint and the contact
                // text.
                string errorString = string.Format("{0}\n\r{1}",
                    Properties.Resources.InvalidLicenseVersionText,
                    Properties.Resources.LicenseAddLicenseKeyText);

                errorString = errorString + "\r\n\r\n" + string.Format(Properties.Resources.EmailContactText);
                errorMessage = errorString;
                return false;
            }

            return true;
        }

        public static string LogAndStore(LogLevel level, string message, List<string> messageLog = null, bool useLicenseWarningLogs = true)
        {
            // Blank messages are neither logged nor stored, and the empty string is returned.
            if(String.IsNullOrWhiteSpace(message)) {
                return "";
            }
            // Without a list the line is still built and returned but stored nowhere lasting.
            if (messageLog == null)
                messageLog = new List<string>();

            string logLine = "";
            // Local time, down to the second.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            switch (level)
            {
                case LogLevel.Info:
                    // useLicenseWarningLogs only controls forwarding to Logger; the line is stored
                    // either way.
                    if (useLicenseWarningLogs)
                        Logger.Info(null, message);
                    logLine = timestamp + " - Info    : " + message;
                    break;
                case LogLevel.Warning:
                    if (useLicenseWarningLogs)
                        Logger.Warning(null, message);
                    logLine = timestamp + " - Warning : " + message;
                    break;
                case LogLevel.Errror:
                    if (useLicenseWarningLogs)
                        Logger.Error(null, message);
                    logLine = timestamp + " - Error   : " + message;
                    break;
                case LogLevel.Spam:
                    if (useLicenseWarningLogs)
                        Logger.Spam(null, message);
                    // Spam messages are labelled Debug in the stored line.
                    logLine = timestamp + " - Debug   : " + message;
                    break;
            }
            // Every non-blank message adds a line; a level not handled above stores an empty
            // string.
            messageLog.Add(logLine);

            return logLine;
        }
    }
}
