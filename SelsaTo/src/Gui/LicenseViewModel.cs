/*
 * Backs the license dialog. Its properties read the current license from the static
 * LicenseControl, and its commands activate, refresh, deactivate or configure the license. They
 * report the outcome through LicenseActivationResult, HintColor and the legacy-key fields. The
 * refresh, activation and deactivation handlers end by recomputing the contact-sales text. A
 * change announced through LicenseControl.Changed re-reads all license properties and starts a
 * timer that blinks HighlightLicenseType through the phases in higlightDuration. Getter-only
 * properties are refreshed by raising their names from Update.
 */
using SelsaTo.Properties;
using SpaceClaim.Api.V251;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Documents;

namespace SelsaTo.Gui
{
    class LicenseViewModel : ViewModelBase
    {
        public LicenseViewModel()
        {
            // The timer is created stopped and only runs after StartHighlightTimer, so
            // constructing the view model does not blink anything.
            m_highlightTimer = new DispatcherTimer();
            m_highlightTimer.Interval = TimeSpan.FromSeconds(higlightDuration.First());
            m_highlightTimer.Tick += new EventHandler(HighlightTimer_Tick);

            // The subscription is made before the initial reads, so later license changes reach
            // this instance. The constructor then fills the sales text, module list and license id
            // once itself.
            LicenseControl.Changed += new EventHandler<LicenseControl.LicenseEventArgs>(LicenseControl_Changed);
            UpdateLicenseSalesText();
            Update();

            LicenseId = LicenseControlLaaS.LicenseId();
        }

        /// <summary>
        /// Reacts to any license change. The type label blinks, a non-empty event message replaces
        /// the result text while an empty one keeps the previous text, and all displayed values are
        /// re-read. Only a Refreshed change re-reads the license id and clears the typed activation
        /// code.
        /// </summary>
        void LicenseControl_Changed(object sender, LicenseControl.LicenseEventArgs e)
        {
            HighlightLicenseType = true;
            StartHighlightTimer();
            if (!string.IsNullOrEmpty(e.Message))
            {
                LicenseActivationResult = e.Message;
            }

            UpdateLicenseSalesText();
            Update();

            if (e.ChangeStatus == LicenseControl.LicenseChangeStatus.Refreshed)
            {
                LicenseId = LicenseControlLaaS.LicenseId();
                ActivationCode = "";
            }
        }

        void Update()
        {
            // Modules is refilled in place rather than replaced, so a view bound to the existing
            // collection sees the new entries.
            Modules.Clear();
            foreach (var module in LicenseControl.Modules)
            {
                Modules.Add(module);
            }
            // These properties compute their values from LicenseControl on each read, so raising
            // their names is how bindings pick up new values.
            OnPropertyChanged("LicenseType");
            OnPropertyChanged("Modules");
            OnPropertyChanged("IsValid");
            OnPropertyChanged("UserName");
            OnPropertyChanged("ContactInformation");
            OnPropertyChanged("LicenseDate");
            OnPropertyChanged("LegacyKeyIsValid");
            OnPropertyChanged("LegacyActivationKey");
            OnPropertyChanged("HighlightLicenseType");
        }

        public ICommand Help
        {
            // Each command is built on first access and cached in its field. Every predicate
            // returns true, so CanExecute is always true.
            get { return m_helpCommand ?? (m_helpCommand = new RelayCommand(obj => { HelpUtils.ShowUserManual("info", "dranemex-license"); }, obj => true)); }
        }

        public ICommand Refresh
        {
            get { return m_refreshCommand ?? (m_refreshCommand = new RelayCommand(obj => { RefreshButton(); }, obj => true)); }
        }

        public ICommand Activate
        {
            get { return m_activateCommand ?? (m_activateCommand = new RelayCommand(obj => { ActivateButton(); }, obj => true)); }
        }

        public ICommand Deactivate
        {
            get { return m_deactivateCommand ?? (m_deactivateCommand = new RelayCommand(obj => { DeactivateButton(); }, obj => true)); }
        }

        public ICommand Cancel
        {
            get { return m_cancelCommand ?? (m_cancelCommand = new RelayCommand(obj => { CancelButton(); }, obj => true)); }
        }

        public ICommand ActivateLegacyKey
        {
            get { return m_activateLegacyKeyCommand ?? (m_activateLegacyKeyCommand = new RelayCommand(obj => { ActivateLegacyKeyButton(); }, obj => true)); }
        }

        public ICommand ShowLicenseActivationLog
        {
            get { return m_showLicenseActivationLogCommand ?? (m_showLicenseActivationLogCommand = new RelayCommand(obj => { ShowLicenseActivationLogButton(); }, obj => true)); }
        }

        public ICommand SetFloatingLicensePathCommand
        {
            get
            {
                if (m_setFloatingLicensePathCommand == null)
                    m_setFloatingLicensePathCommand = new RelayCommand(obj => {
                        // A WinForms open-file dialog limited to .lfx files. Cancelling it leaves
                        // the path untouched.
                        var dialog = new System.Windows.Forms.OpenFileDialog

                        {
                            Filter = "LFX files (*.lfx)|*.lfx",
                            Title = "Select the license file floating.lfx"
                        };

                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            SetFloatingLicensePath(dialog.FileName);
                        }
                    }, obj => true);
                return m_setFloatingLicensePathCommand;
            }
        }

        public ICommand UnsetFloatingLicensePathCommand
        {
            get
            {
                if (m_unsetFloatingLicensePathCommand == null)
                    m_unsetFloatingLicensePathCommand = new RelayCommand(obj => {

                        // The cached field is emptied along with the stored path, so the next read
                        // goes back to LicenseControl.
                        LicenseControl.ClearFloatingLicensePath();
                        m_floatingLicensePath = "";
                        OnPropertyChanged(nameof(FloatingLicensePath));

                    }, obj => true);
                return m_unsetFloatingLicensePathCommand;
            }
        }

        public string FloatingLicensePath
        {
            get
            {
                // The cache is filled lazily from the folder LicenseControl reports, with the file
                // name appended: a stored "C:\Lic" reads as "C:\Lic\floating.lfx". While
                // LicenseControl reports no path, the property stays empty.
                if (string.IsNullOrEmpty(m_floatingLicensePath) && !string.IsNullOrEmpty(LicenseControl.GetFloatingLicensePath()))
                    m_floatingLicensePath = Path.Combine(LicenseControl.GetFloatingLicensePath(), "floating.lfx");


                return m_floatingLicensePath;
            }
            set
            {
                // A rejected path leaves the cached value as it was. The notification still fires,
                // so the bound field re-reads it.
                SetFloatingLicensePath(value);
                OnPropertyChanged(nameof(FloatingLicensePath));
            }
        }

        /// <summary>
        /// On failure the reason goes to LicenseActivationResult and nothing else changes. On
        /// success the cache takes the value GetFloatingLicensePath returns as it is, without the
        /// file name that the getter appends.
        /// </summary>
        private void SetFloatingLicensePath(string path) {

            string message;
            if (!LicenseControl.SetFloatingLicensePath(path, out message))
            {
                LicenseActivationResult = message;
                return;
            }

            m_floatingLicensePath = LicenseControl.GetFloatingLicensePath();
            OnPropertyChanged(nameof(FloatingLicensePath));
        }
        
        public ObservableCollection<string> Modules
        {
            get
            {
                return modules;
            }
            set
            {
                modules = value;
                OnPropertyChanged("Modules");
            }
        }

        public string LicenseType
        {
            get { return LicenseControl.Name; }
        }

        public bool HighlightLicenseType
        {
            get
            {
                return m_highlightLicenseType;
            }
            set
            {
                m_highlightLicenseType = value; OnPropertyChanged("HighlightLicenseType");
            }
        }

        public string IsValid
        {
            get
            {
                // A DaysLeft of int.MaxValue means unlimited, and 1 uses the singular text.
                // Otherwise the count is prefixed, so 30 gives "30 " followed by the n-days text,
                // and this is appended to the valid caption. When IsBasicEnabled is false, the
                // result is the invalid text whatever the day count.
                string daysText = LicenseControl.DaysLeft == int.MaxValue ? Resources.LicenseDaysValidUnlimitedText : (LicenseControl.DaysLeft == 1 ? Resources.LicenseDaysValidOneDayText : LicenseControl.DaysLeft.ToString() + " " + Resources.LicenseDaysValidNDaysText);
                if (!LicenseControl.IsBasicEnabled)
                    return Resources.InvalidText;
                return Resources.ValidLicenseCaptionText + daysText;
            }
        }
        
        public string UserName
        {
            get
            {
                return LicenseControl.User;
            }
            // The setter ignores the assigned value and only raises the notification, so assigning
            // makes bindings re-read LicenseControl. ContactInformation and LicenseDate below work
            // the same way.
            set { OnPropertyChanged("UserName"); }
        }

        public string ContactInformation
        {
            get
            {
                return LicenseControl.Contact;
            }
            set { OnPropertyChanged("ContactInformation"); }
        }

        public string LicenseDate
        {
            get
            {
                return LicenseControl.EndDate;
            }
            set { OnPropertyChanged("LicenseDate"); }
        }

        public int LicenseId
        {
            get { return m_id; }
            set
            {
                m_id = value;
                OnPropertyChanged("LicenseId");
            }
        }

        public string ActivationCode
        {
            get { return m_activationCode; }
            set
            {
                m_activationCode = value;
                OnPropertyChanged("ActivationCode");
            }
        }

        public string LegacyKeyIsValid
        {
            get { return m_legacyKeyIsValid; }
            set
            {
                m_legacyKeyIsValid = value;
                OnPropertyChanged("LegacyKeyIsValid");
                OnPropertyChanged("LegacyLicenseHintVisible");
            }
        }

        public string LegacyActivationKey
        {
            get { return m_legacyActivationKey; }
            set
            {
                m_legacyActivationKey = value;
                OnPropertyChanged("LegacyActivationKey");
            }
        }
        public bool LegacyLicenseHintVisible
        {
            get { return !string.IsNullOrEmpty(LicenseLegacyActivationResult); }
        }
        public SolidColorBrush HintColor
        {
            get { return m_hintColor; }
            set
            {
                m_hintColor = value; 
                OnPropertyChanged("HintColor");
  
            }
        }

        public string LicenseLegacyActivationResult
        {
            get { return m_licenseLegacyActivationResult; }
            set
            {
                m_licenseLegacyActivationResult = value;
                OnPropertyChanged("LicenseLegacyActivationResult");
            }
        }

        /// <summary>
        /// Visibility flags like this one are true when their text is non-empty. The text's setter
        /// raises the flag's notification.
        /// </summary>
        public bool LicenseHintVisible
        {
            get { return !string.IsNullOrEmpty(LicenseActivationResult); }
        }

        public string LicenseActivationResult
        {
            get { return m_licenseActivationResult; }
            set
            {
                m_licenseActivationResult = value;
                OnPropertyChanged("LicenseActivationResult");
                OnPropertyChanged("LicenseHintVisible");
            }
        }

        public string LicenseContactSalesText
        {
            get { return m_licenseContactSalesText; }
            set
            {
                m_licenseContactSalesText = value;
                OnPropertyChanged("LicenseContactSalesText");
                OnPropertyChanged("LicenseContactSalesVisible");
            }
        }

        public bool LicenseContactSalesVisible
        {
            get { return !string.IsNullOrEmpty(LicenseContactSalesText); }
        }

        void RefreshButton()
        {
            LegacyKeyIsValid = "";
            LicenseLegacyActivationResult = "";
            // Both outcomes raise IsValid so the validity line is read again after the refresh.
            // Failure shows LicenseControl's status text in red; success shows a green message
            // stamped with the current time.
            if (!LicenseControl.Refresh())
            {
                HintColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
                OnPropertyChanged("IsValid");
                LicenseActivationResult = LicenseControl.StatusMessage;
            }
            else
            {
                HintColor = new SolidColorBrush(System.Windows.Media.Colors.Green);
                OnPropertyChanged("IsValid");
                LicenseActivationResult = string.Format(Resources.LicenseInformationRefreshedText, System.DateTime.Now);
            }
            
            UpdateLicenseSalesText();
        }
        void UpdateLicenseSalesText()
        {
            // The default is the consulting text, and each branch for a missing tier assigns that
            // same text. It is replaced by the SpaceClaim activation text only when the creative,
            // pro and unlimited flags are all set and IsSpaceClaimMelnevexLicense is true.
            LicenseContactSalesText = Resources.LicenseNeedConsultingContactRst;
            if (!LicenseControl.IsCreativeEnabled)
            {
                LicenseContactSalesText = Resources.LicenseNeedConsultingContactRst;
            }
            else if (!LicenseControl.IsProEnabled)
            {
                LicenseContactSalesText = Resources.LicenseNeedConsultingContactRst;
            }
            else if (!LicenseControl.IsUnlimitedEnabled)
            {
                LicenseContactSalesText = Resources.LicenseNeedConsultingContactRst;
            }
            else if (LicenseControl.IsSpaceClaimMelnevexLicense)
            {
                LicenseContactSalesText = Resources.LicenseActivatedViaSpaceClaimLicenseRst;
            }
        }

        void ActivateButton()
        {
            LegacyKeyIsValid = "";
            LicenseLegacyActivationResult = "";
            // Both inputs are checked before LicenseControl is called. A license id of 0 or below,
            // or an empty code, stops here with a red error.
            if (LicenseId <= 0)
            {
                HintColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
                LicenseActivationResult = Resources.LicenseActivationErrorInvalidIdText;
                UpdateLicenseSalesText();
                return;
            }
            if (String.IsNullOrEmpty(ActivationCode)) {
                HintColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
                LicenseActivationResult = Resources.LicenseActivationErrorInvalidActivateionCodeText;
                UpdateLicenseSalesText();
                return;
            }

            string doctorMessage;
            // A successful activation is not enough on its own: the new LicenseControl.LicenseKey
            // must also be stored, and a failed save is reported in red and logged. If activation
            // fails, the message filled by Activate is shown.
            if (LicenseControl.Activate(LicenseId, ActivationCode, out doctorMessage))
            {
                if (!LicenseControl.StoreLicenseKey(LicenseControl.LicenseKey))
                {
                    OnPropertyChanged("IsValid");
                    LicenseActivationResult = Resources.FailedToSaveLicenseToRegistry;
                    HintColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    Logger.ErrorUser(null, Resources.FailedToSaveLicenseToRegistry);
                }
                else
                {
                    OnPropertyChanged("IsValid");
                    HintColor = new SolidColorBrush(System.Windows.Media.Colors.Green);
                    LicenseActivationResult = LicenseControl.StatusMessage;
                }
            }
            else
            {
                OnPropertyChanged("IsValid");
                HintColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
                LicenseActivationResult = doctorMessage;
            }


            UpdateLicenseSalesText();
        }

        void DeactivateButton()
        {
            LegacyKeyIsValid = "";
            LicenseLegacyActivationResult = "";
            // Only a Yes answer deactivates. No leaves the license as it is, though the legacy
            // fields are already cleared above and the sales text is still recomputed.
            if (MessageBox.Show(Resources.ResetLicenseMessage,
                          Resources.ResetLicenseText,
                          MessageBoxButton.YesNo,
                          MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                if (!LicenseControl.Deactivate())
                {
                    LicenseActivationResult = LicenseControl.StatusMessage;
                    HintColor = new SolidColorBrush(System.Windows.Media.Colors.Red);
                }
                else
                {
                    LicenseActivationResult = Resources.LicenseDeactivatedByUserText;
                    HintColor = new SolidColorBrush(System.Windows.Media.Colors.Green);
                }
            }
            UpdateLicenseSalesText();
        }

        void ShowLicenseActivationLogButton()
        {
            // The log is followed by a blank line and the current contact-sales text.
            CustomMessageBox.ShowOkDialog(Resources.LicenseActivationLog, LicenseControl.LicenseActivationLog + "\n\n" + LicenseContactSalesText, 1000);
        }
        /// <summary>
        /// Activates with the raw legacy key typed by the user and, on success, stores that same
        /// key rather than LicenseControl.LicenseKey. Results go to the legacy-key fields. Success
        /// also posts a timestamped message in green, while the failure paths leave HintColor
        /// unchanged.
        /// </summary>
        void ActivateLegacyKeyButton()
        {
            string message;
            if (LicenseControl.Activate(m_legacyActivationKey, out message))
            {
                if (!LicenseControl.StoreLicenseKey(m_legacyActivationKey))
                {
                    LegacyKeyIsValid = Resources.InvalidText;
                    LicenseLegacyActivationResult = Resources.FailedToSaveLicenseToRegistry;
                    Logger.ErrorUser(null, Resources.FailedToSaveLicenseToRegistry);
                }
                else
                {
                    string friendlyMessage = string.Format(Resources.LicenseActivatedText,
                                                           System.DateTime.Now, Environment.NewLine);

                    LicenseLegacyActivationResult = "";
                    LegacyKeyIsValid = Resources.ValidText;
                    LicenseActivationResult = friendlyMessage;
                    HintColor = new SolidColorBrush(System.Windows.Media.Colors.Green);
                }
            }
            else
            {
                LicenseLegacyActivationResult = Resources.InvalidLicenseEnteredText;
                LegacyKeyIsValid = Resources.InvalidText;
                LicenseActivationResult = Resources.InvalidLicenseEnteredText;
            }

            UpdateLicenseSalesText();
        }

        /// <summary>
        /// Clears all messages and the legacy key, then calls Close, which raises the base Closing
        /// event for whatever hosts the dialog.
        /// </summary>
        void CancelButton()
        {
            LicenseActivationResult = "";
            LegacyKeyIsValid = "";
            LegacyActivationKey = "";
            LicenseLegacyActivationResult = "";
            Close();
        }

        /// <summary>
        /// Restarts the blink sequence from its first phase even if a previous one is running. The
        /// caller has already set HighlightLicenseType to true.
        /// </summary>
        void StartHighlightTimer()
        {
            m_highlightTimer.Stop();
            m_highlightIndex = 0;
            m_highlightTimer.Interval = TimeSpan.FromSeconds(higlightDuration.First());
            m_highlightTimer.Start();
        }

        /// <summary>
        /// Each tick flips the highlight (off at an odd index, on at an even one) and arms the
        /// timer for the next phase. With durations 2, 1, 20 and MaxValue, the label is on for 2 s,
        /// off for 1 s and on for 20 s. Index 3 then hits MaxValue, which ends the sequence with
        /// the highlight off and the index reset.
        /// </summary>
        private void HighlightTimer_Tick(object sender, EventArgs e)
        {
            m_highlightIndex++;
            HighlightLicenseType = m_highlightIndex % 2 == 0;
            m_highlightTimer.Stop();

            if (m_highlightIndex < higlightDuration.Count && higlightDuration[m_highlightIndex] < double.MaxValue)
            {
                m_highlightTimer.Interval = TimeSpan.FromSeconds(higlightDuration[m_highlightIndex]);
                m_highlightTimer.Start();
            }
            else
            {
                HighlightLicenseType = false;
                m_highlightIndex = 0;
            }
        }

        ICommand m_helpCommand;
        ICommand m_refreshCommand;
        ICommand m_activateCommand;
        ICommand m_deactivateCommand;
        ICommand m_cancelCommand;
        ICommand m_activateLegacyKeyCommand;
        ICommand m_showLicenseActivationLogCommand;
        ICommand m_setFloatingLicensePathCommand;
        ICommand m_unsetFloatingLicensePathCommand;

        int m_id;
        string m_activationCode = "";
        string m_legacyActivationKey = "";
        string m_legacyKeyIsValid = "";
        string m_licenseLegacyActivationResult = "";
        string m_licenseActivationResult = "";
        string m_licenseContactSalesText = "";
        string m_floatingLicensePath = "";

        bool m_highlightLicenseType;
        DispatcherTimer m_highlightTimer;
        int m_highlightIndex;
        /// <summary>
        /// Seconds for each highlight phase, alternating on and off. A double.MaxValue entry ends
        /// the sequence, as does running past the end of the list.
        /// </summary>
        List<double> higlightDuration = new List<double> { 2, 1, 20, double.MaxValue };
        ObservableCollection<string> modules = new ObservableCollection<string>();
        /// <summary>
        /// Colour of the result text until the first command sets red or green.
        /// </summary>
        SolidColorBrush m_hintColor = new SolidColorBrush(System.Windows.Media.Colors.DarkOliveGreen);
    }
}
