/*
 * Asks a web endpoint for update and information messages, at most once per calendar day unless
 * forced, and shows each one as a dialog unless the user has chosen to ignore it. CheckForUpdates
 * checks the license and the last check date stored in the registry, then starts a thread that
 * builds a query URL, downloads JSON and deserializes it into UpdateResponses.
 * ShouldIgnoreResponse decides per response from an ignore record and the Valid window. After a
 * dialog, IgnoreResponse writes that record under the same Updater registry path, keyed by
 * response id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelsaTo.Gui;
using SpaceClaim.Api.V251;

namespace SelsaTo
{
	public static class UpdaterUtils
	{
		private const string UPDATER_URL = "https://www.updates.example/updater/DynamicsForSpaceClaim/check.php";
		private const string UPDATER_LASTCHECK_KEY = "LastCheck";

		public enum ButtonType
		{
			None,
			Yes,
			No,
			Ignore,
			Checkbox
		}

		private enum UpdateResponseType
		{
			None,
			Update,
			Information
		}
		
		[DataContract]
		public class Valid
		{
			[DataMember]
			internal string startDate;
			[DataMember]
			internal string endDate;
			[DataMember]
			internal bool showOnlyAlone;

			/// <summary>
			/// Returns false when showOnlyAlone is set and a dialog was already shown in this run.
			/// Otherwise it fails only on a parseable start date still in the future or a parseable
			/// end date already past. Unparseable dates are logged and do not count, so an empty
			/// start with yesterday as the end gives false.
			/// </summary>
			internal bool IsValid(int numberOfDisplayedResponses)
			{
				if (showOnlyAlone && numberOfDisplayedResponses > 0)
				{
					return false;
				}

				var valid = true;

				if (!String.IsNullOrEmpty(startDate))
				{
					DateTime startDateTime;
					if (DateTime.TryParse(startDate, out startDateTime))
					{
						valid = DateTime.Now >= startDateTime;
					}
					else
					{
						Logger.Warning(null, "Can't read date time from startDate tag in information response");
					}
				}

				if (!String.IsNullOrEmpty(endDate))
				{
					DateTime endDateTime;
					if (DateTime.TryParse(endDate, out endDateTime))
					{
						valid = valid && DateTime.Now <= endDateTime;
					}
					else
					{
						Logger.Warning(null, "Can't read date time from endDate tag in information response");
					}
				}

				return valid;
			}
		}

		[DataContract]
		public class Button
		{
			[DataMember]
			internal string buttonName = ButtonType.None.ToString();
			[DataMember]
			internal string text = "";
			[DataMember]
			internal int tabIndex = -1;
			[DataMember]
			internal int width = 0;
		}

		[DataContract]
		private class UpdateResponse
		{
			[DataMember]
			internal UpdateResponseType type;
			[DataMember]
			internal string id = "";
			[DataMember]
			internal string caption = "";
			[DataMember]
			internal string message = "";
			[DataMember]
			internal string link = "";
			[DataMember(Name = "buttons")]
			internal List<Button> buttons = new List<Button>();
			[DataMember(Name = "valid")]
			internal Valid valid = new Valid();
		}

		[DataContract]
		private class UpdateResponses
		{
			[DataMember]
			internal List<UpdateResponse> responses;
		}

		/// <summary>
		/// A permanent ignore stores the literal "ignore". Otherwise it stores the short date two
		/// days ahead in the current culture, which ShouldIgnoreResponse parses back as midnight of
		/// that day. Dismissing on the 10th at 15:00 stores the 12th, and the message can show
		/// again from 00:00 on the 12th.
		/// </summary>
		static void IgnoreResponse(UpdateResponse response, bool permanent)
		{
			var ignoreValue = "ignore";
			if (!permanent)
			{
				ignoreValue = DateTime.Now.AddDays(2).ToShortDateString();
			}
			RegistryUtils.SetRegistryValue(response.id, ignoreValue, @"Updater" + Path.DirectorySeparatorChar);
			Logger.Info(null, "Ignoring \"{0}\" {1}.", response.id, (permanent ? "permanently" : String.Format("until {0}", ignoreValue)));
		}

		/// <summary>
		/// Ignores on "ignore", on "none" in any case, or on a stored date still in the future. A
		/// value that is neither and does not parse is logged and does not ignore. An out-of-window
		/// Valid is then ORed in.
		/// </summary>
		static bool ShouldIgnoreResponse(UpdateResponse response, int numberOfDisplayedResponses)
		{
			var registryValue = (string)RegistryUtils.GetRegistryValue(response.id, @"Updater" + Path.DirectorySeparatorChar);
			var ignore = false;
			if (registryValue != null)
			{
				if (registryValue == "ignore")
				{
					ignore = true;
				}
				else
				{
					try
					{
						ignore = String.Equals(registryValue, "none", StringComparison.OrdinalIgnoreCase) || DateTime.Now < DateTime.Parse(registryValue);
					}
					catch (Exception)
					{
						Logger.Warning(null, "Could not parse \"{0}\" as a date.", registryValue);
					}
				}
			}
			// The JSON deserializer does not run field initializers, so a response without a valid
			// field arrives with null here and is treated as valid.
			var invalid = response.valid == null ? false : !response.valid.IsValid(numberOfDisplayedResponses);
			ignore = ignore || invalid;
			Logger.Info(null, "\"{0}\" has{1} been recorded to be ignored.", response.id, (ignore ? "" : " not"));
			return ignore;
		}

		public static void CheckForUpdates(bool forceCheck = false)
		{
			// A forced check sends today as lastcheck. Otherwise the stored value is sent, and a
			// null value formats as empty text in the URL.
			var lastCheck = DateTime.Now.ToShortDateString();
			if (!LicenseControl.IsBasicEnabled)
			{
				return;
			}
			if (!forceCheck)
			{
				lastCheck = (string)RegistryUtils.GetRegistryValue(UPDATER_LASTCHECK_KEY, @"Updater" + Path.DirectorySeparatorChar);
				try
				{
					// DateTime.Parse throws on a missing or unreadable value, and the empty catch
					// lets the check go ahead in that case.
					if (DateTime.Parse(lastCheck) >= DateTime.Now.Date)
					{
						return;
					}
				}
				catch (Exception)
				{ }
			}
			// The network call and the dialogs run on a new thread, so CheckForUpdates returns at
			// once.
			new Thread(() =>
			{
				using (new ScopeLogger(null, "CheckForUpdates"))
				{
					try
					{
						var platform = "win32";
						if (Environment.Is64BitProcess)
						{
							platform = "win64";
						}
						var license = LicenseControl.IsLaasLicense ? LicenseControl.InstallationId : LicenseControl.LicenseKey;
						var url = String.Format("{0}?version={1}&serialization={2}&lang={3}&platform={4}&product={5}&osversion={6}&lastcheck={7}&license={8}",
							UPDATER_URL,
							VersionUtils.CURRENT_VERSION,
							VersionUtils.CURRENT_SERIALIZATION,
							System.Globalization.CultureInfo.CurrentCulture.Name,
							platform,
							AboutViewModel.AssemblyProduct,
							Environment.OSVersion.Version,
							lastCheck,
							Uri.EscapeDataString(license));
						// The license is the last query parameter, so over-length truncation cuts
						// into it first.
						url = TruncateUrl(url, 2000);
						// This sets the protocol for the whole process, before the request is
						// made.
						System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
						// The license is masked in the log line. An index of -1 means truncation
						// removed the parameter name.
						var licenseIndex = url.IndexOf("&license=", StringComparison.Ordinal);
						Logger.Info(null, "Checking for updates with the URL: {0}", licenseIndex >= 0 ? url.Substring(0, licenseIndex) + "&license=***" : url);
						var wc = new WebClient();
						var result = wc.DownloadString(url);
						var mStream = new MemoryStream(new UTF8Encoding().GetBytes(result));
						var serializer = new DataContractJsonSerializer(typeof(UpdateResponses));
						mStream.Position = 0;
						var responses = (UpdateResponses)serializer.ReadObject(mStream);
						// Counts only dialogs shown in this run, and feeds the showOnlyAlone rule
						// in Valid.
						var numberOfDisplayedResponses = 0;
						foreach (var response in responses.responses)
						{
							Logger.Info(null, "Got response: id = \"{0}\", type = \"{1}\", caption = \"{2}\", link = \"{3}\", message = \n\"{4}\"",
								response.id, response.type, response.caption, response.link, response.message);
							// A forced check shows even ignored responses, but NoPopups suppresses
							// every dialog.
							if (!SelsaToPlugin.NoPopups &&
								((!ShouldIgnoreResponse(response, numberOfDisplayedResponses)) || forceCheck))
							{
								if (response.type == UpdateResponseType.Update ||
									response.type == UpdateResponseType.Information)
								{
									++numberOfDisplayedResponses;
									Logger.Info(null, "Showing message box for \"{0}\".", response.id);
									// Default Yes, remind-in-two-days and Ignore buttons, handed
									// to UpdateButtonText along with the response's own button
									// list.
									var buttonInfo = new CustomMessageBox.ButtonInfo(
										new List<Button> {
												new Button() { buttonName = ButtonType.Yes.ToString(), text = SelsaTo.Properties.Resources.YesText},
												new Button() { buttonName = ButtonType.No.ToString(), text = SelsaTo.Properties.Resources.RemindMeInTwoDaysText, width = 200 },
												new Button() { buttonName = ButtonType.Ignore.ToString(), text = SelsaTo.Properties.Resources.IgnoreText }});
									buttonInfo.UpdateButtonText(response.buttons);
									var dialogResult = CustomMessageBox.ShowDialog(response.caption, response.message, buttonInfo);
									if (dialogResult == DialogResult.Yes)
									{
										Uri linkUri;
										if (TryGetWebLink(response.link, out linkUri))
										{
											Process.Start(linkUri.AbsoluteUri);
											Logger.Info(null, "Following link \"{0}\".", response.link);
										}
										else
										{
											Logger.Warning(null, "Not following link \"{0}\": only http and https links are opened.", response.link);
										}
									}
									// Yes or Ignore records a permanent ignore. Any other result,
									// such as No or closing, records the two-day delay.
									IgnoreResponse(response, dialogResult == DialogResult.Ignore || dialogResult == DialogResult.Yes);
								}
								else if (forceCheck && response.type == UpdateResponseType.None)
								{
									// Type None appears only on a forced check, is not counted and
									// is never recorded as ignored.
									CustomMessageBox.ShowOkDialog(response.caption, response.message);
								}
							}
						}

						// Reached only if the whole loop finished without throwing. A null
						// responses list throws inside the try, so the date is not saved.
						RegistryUtils.SetRegistryValue(UPDATER_LASTCHECK_KEY, DateTime.Now.ToShortDateString(), @"Updater" + Path.DirectorySeparatorChar);
					}
					catch (Exception e)
					{
						Logger.Warning(null, "Could not check for updates: {0}", e.Message);
					}
				}
			}).Start();
		}

		/// <summary>
		/// Accepts only absolute http or https URIs, so other schemes are never passed to
		/// Process.Start.
		/// </summary>
		private static bool TryGetWebLink(string link, out Uri uri)
		{
			return Uri.TryCreate(link, UriKind.Absolute, out uri) &&
				(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>
		/// A null URL becomes empty. For a 2050-character URL with a max of 2000, the first 2000
		/// characters are kept and the last 50 are logged.
		/// </summary>
		private static string TruncateUrl(string url, int maxLength)
		{
			if(url == null)
			{
				Logger.Warning(null, "Empty URL in update utils");
				return "";
			}
			if (url.Length > maxLength)
			{
				Logger.Warning(null, "URL longer than max length of " + maxLength + ". Truncating last part of the url");
				Logger.Warning(null, "Truncated part is " + url.Substring(maxLength));
				return url.Substring(0, maxLength);
			}
			return url;
		}
	}
}
