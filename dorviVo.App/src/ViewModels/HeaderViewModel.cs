/*
 * Backs the header shared by all screens with change-notifying properties for active section,
 * patient and test text, navigation buttons, battery icon and username. OnResumeAsync subscribes
 * to navigation-state, sole connection, sole status and user-change events, and OnSuspendAsync
 * removes them, so the two must be called in pairs. Each navigation change runs OnUpdate, which
 * works out the section flags and header text from the new state and the shared TestModel. Sole
 * events run UpdateIcon, which maps the lower of the two battery levels to an icon and tooltip.
 * Commands resolve StateManager and TestModel from SimpleIoc and navigate, using
 * TestModel.SelectedTestIndex and ReturnToRecord as state shared with other screens.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using MaterialDesignThemes.Wpf;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.Base.FileOperator;
using dorviVo.Base.SoleConnector;
using System.Diagnostics;
using System.Windows.Resources;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// View component handling the common header of all screens
    /// </summary>
    public class HeaderViewModel : BaseViewModel
    {
        /// <summary>
        /// Initial header values shown until the first sole or navigation event updates them: full
        /// battery icon, no connection, help visible.
        /// </summary>
        private PackIconKind mBatteryIconKind = PackIconKind.Battery;
        private string mBatteryToolTip = "";
        private PackIconKind mStatusIconKind = PackIconKind.ConnectionOff;
        private bool mHelpIconVisible = true;
        private Visibility mHeaderVisibility;
        private bool mIsRecordActive;
        private bool mIsAnalysisActive;
        private bool mIsSettingActive;
        private bool mIsTestDetailActive;
        private bool mIsSyncing;
        private bool mIsSavePossible;
        private string mSyncProgress;
        private bool mIsRecording;
        private bool mIsComparing;

        /// <summary>
        /// Header text for the single test, or for the left test when two tests are compared; the B
        /// fields below hold the right test and are only written in compare mode.
        /// </summary>
        private string mPatientName;
        private string mPatientDetails;
        private string mTestDetails;

        private string mPatientNameB;
        private string mPatientDetailsB;
        private string mTestDetailsB;

        /// <summary>
        /// Enabled only in the single-test detail view, and kept in step with whether
        /// LeftButtonCommand and RightButtonCommand can find a neighbouring test.
        /// </summary>
        private bool mIsLeftButtonEnabled;
        private bool mIsRightButtonEnabled;
        private bool mBatteryToolTipEnabled;
        private bool mStatusIconVisible;
        private string mBackPath;
        private string mUsername;
        private bool mIsUsernameActive;

        /// <summary>
        /// Like every setter here, it raises PropertyChanged only when the value really changes, so
        /// OnUpdate can reassign all flags on each navigation without refreshing unchanged
        /// bindings.
        /// </summary>
        public Visibility HeaderVisibility
        {
            get { return mHeaderVisibility; }
            set
            {
                if (mHeaderVisibility == value)
                    return;

                mHeaderVisibility = value;

                RaisePropertyChanged(nameof(HeaderVisibility));
            }
        }

        public bool IsRecordActive
        {
            get { return mIsRecordActive; }
            set
            {
                if (mIsRecordActive == value)
                    return;

                mIsRecordActive = value;

                RaisePropertyChanged(nameof(IsRecordActive));
            }
        }

        public bool IsAnalysisActive
        {
            get { return mIsAnalysisActive; }
            set
            {
                if (mIsAnalysisActive == value)
                    return;

                mIsAnalysisActive = value;

                RaisePropertyChanged(nameof(IsAnalysisActive));
            }
        }

        public bool IsSettingActive
        {
            get { return mIsSettingActive; }
            set
            {
                if (mIsSettingActive == value)
                    return;

                mIsSettingActive = value;

                RaisePropertyChanged(nameof(IsSettingActive));
            }
        }

        public bool IsTestDetailActive
        {
            get { return mIsTestDetailActive; }
            set
            {
                if (mIsTestDetailActive == value)
                    return;

                mIsTestDetailActive = value;

                RaisePropertyChanged(nameof(IsTestDetailActive));
            }
        }

        public bool IsSyncing
        {
            get { return mIsSyncing; }
            set
            {
                if (value == mIsSyncing) return;

                mIsSyncing = value;
                RaisePropertyChanged(nameof(IsSyncing));
            }
        }

        public bool IsSavePossible
        {
            get { return mIsSavePossible; }
            set
            {
                if (value == mIsSavePossible) return;

                mIsSavePossible = value;
                RaisePropertyChanged(nameof(IsSavePossible));
            }
        }

        /// <summary>
        /// Writes made while IsSyncing is false are dropped, not stored, so the last accepted text
        /// stays after syncing ends; IsSyncing has to be set to true before progress is reported.
        /// </summary>
        public string SyncProgress
        {
            get { return mSyncProgress; }
            set
            {
                //Value can only be set when syncing is activated
                if (!mIsSyncing || mSyncProgress == value) return;

                mSyncProgress = value;
                RaisePropertyChanged(nameof(SyncProgress));
            }
        }

        public bool IsRecording
        {
            get { return mIsRecording; }
            set
            {
                if (value == mIsRecording) return;

                mIsRecording = value;
                RaisePropertyChanged(nameof(IsRecording));
            }
        }

        public bool IsComparing
        {
            get { return mIsComparing; }
            set
            {
                if (mIsComparing == value) return;

                mIsComparing = value;
                RaisePropertyChanged(nameof(IsComparing));
            }
        }

        public string PatientName
        {
            get { return mPatientName; }
            set
            {
                if (mPatientName == value)
                    return;
                mPatientName = value;
                RaisePropertyChanged(nameof(PatientName));
            }
        }

        public string PatientDetails
        {
            get { return mPatientDetails; }
            set
            {
                if (mPatientDetails == value)
                    return;
                mPatientDetails = value;
                RaisePropertyChanged(nameof(PatientDetails));
            }
        }

        public string TestDetails
        {
            get { return mTestDetails; }
            set
            {
                if (mTestDetails == value)
                    return;
                mTestDetails = value;
                RaisePropertyChanged(nameof(TestDetails));
            }
        }

        public string PatientNameB
        {
            get { return mPatientNameB; }
            set
            {
                if (mPatientNameB == value)
                    return;
                mPatientNameB = value;
                RaisePropertyChanged(nameof(PatientNameB));
            }
        }

        public string PatientDetailsB
        {
            get { return mPatientDetailsB; }
            set
            {
                if (mPatientDetailsB == value)
                    return;
                mPatientDetailsB = value;
                RaisePropertyChanged(nameof(PatientDetailsB));
            }
        }

        public string TestDetailsB
        {
            get { return mTestDetailsB; }
            set
            {
                if (mTestDetailsB == value)
                    return;
                mTestDetailsB = value;
                RaisePropertyChanged(nameof(TestDetailsB));
            }
        }

        public bool IsLeftButtonEnabled
        {
            get { return mIsLeftButtonEnabled; }
            set
            {
                if (mIsLeftButtonEnabled == value)
                    return;
                mIsLeftButtonEnabled = value;
                RaisePropertyChanged(nameof(IsLeftButtonEnabled));
            }
        }

        public bool IsRightButtonEnabled
        {
            get { return mIsRightButtonEnabled; }
            set
            {
                if (mIsRightButtonEnabled == value)
                    return;
                mIsRightButtonEnabled = value;
                RaisePropertyChanged(nameof(IsRightButtonEnabled));
            }
        }

        public PackIconKind BatteryIconKind
        {
            get { return mBatteryIconKind; }
            set
            {
                if (mBatteryIconKind == value)
                    return;

                mBatteryIconKind = value;
                RaisePropertyChanged(nameof(BatteryIconKind));
            }
        }

        public string BatteryToolTip
        {
            // The getter turns null into an empty string so the binding never sees null, while the
            // setter stores null as given and compares against the raw field.
            get { return mBatteryToolTip??""; }
            set
            {
                if (value == mBatteryToolTip)
                    return;
                mBatteryToolTip = value;
                RaisePropertyChanged(nameof(BatteryToolTip));
            }
        }

        public bool BatteryToolTipEnabled
        {
            get { return mBatteryToolTipEnabled; }
            set
            {
                if (value == mBatteryToolTipEnabled)
                    return;
                mBatteryToolTipEnabled = value;
                RaisePropertyChanged(nameof(BatteryToolTipEnabled));
            }
        }

        public PackIconKind StatusIconKind
        {
            get { return mStatusIconKind; }
            set
            {
                if (mStatusIconKind == value)
                    return;

                mStatusIconKind = value;
                RaisePropertyChanged(nameof(StatusIconKind));
            }
        }

        public bool StatusIconVisible
        {
            get { return mStatusIconVisible; }
            set
            {
                if (mStatusIconVisible == value)
                    return;

                mStatusIconVisible = value;
                RaisePropertyChanged(nameof(StatusIconVisible));
            }
        }

        public bool HelpIconVisible
        {
            get { return mHelpIconVisible; }
            set
            {
                if (mHelpIconVisible == value)
                    return;

                mHelpIconVisible = value;
                RaisePropertyChanged(nameof(HelpIconVisible));
            }
        }

        public string BackPath
        {
            get { return mBackPath; }
            set
            {
                if (mBackPath == value)
                    return;
                mBackPath = value;
                RaisePropertyChanged(nameof(BackPath));
            }
        }

        public string Username
        {
            get { return mUsername; }
            set
            {
                if (mUsername == value)
                    return;
                mUsername = value;
                RaisePropertyChanged(nameof(Username));
            }
        }

        public bool IsUsernameActive
        {
            get { return mIsUsernameActive; }
            set
            {
                if (mIsUsernameActive == value)
                    return;
                mIsUsernameActive = value;
                RaisePropertyChanged(nameof(IsUsernameActive));
            }
        }

        /// <summary>
        /// Each command is created on first access of its property and cached, so every binding
        /// gets the same instance.
        /// </summary>
        private ICommand mSettingCommand;
        private ICommand mHelpCommand;
        private ICommand mLogoutCommand;
        private ICommand mCloseButtonCommand;
        private ICommand mLeftButtonCommand;
        private ICommand mRightButtonCommand;

        public ICommand SettingCommand
        {
            get
            {
                if (mSettingCommand == null)
                {
                    // Opens settings, and records in TestModel whether closing settings should
                    // lead back to the record screen instead of the tests list.
                    mSettingCommand = new RelayCommand(() =>
                    {
                        HandleExceptions(async () =>
                        {
                            var stateManager = SimpleIoc.Default.GetInstance<StateManager>();

                            SettingsViewModel newState;
                            // The settings view model is constructed inside busy mode; the busy
                            // scope is disposed before NavigateAsync runs.
                            using (await stateManager.EnterBusyModeAsync())
                            {
                                newState = new SettingsViewModel();
                            }

                            var testModel = SimpleIoc.Default.GetInstance<TestModel>();
                            // The flag is set only when leaving an idle record screen: for
                            // example, with IsRecordActive true and IsRecording, IsSyncing and
                            // IsSavePossible all false, ReturnToRecord becomes true and
                            // CloseButtonCommand later opens RecordViewModel; if any of those
                            // three is true the flag is left as it was.
                            if (IsRecordActive && !IsRecording && !IsSyncing && !IsSavePossible)
                                testModel.ReturnToRecord = true;

                            await stateManager.NavigateAsync(newState);
                        });    
                    });
                }
                return mSettingCommand;
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                if (mHelpCommand == null)
                {
                    mHelpCommand = new RelayCommand(() =>
                    {

                        HandleExceptions(async () =>
                        {
                            // Retrieve the resource stream from the current application
                            // Create a temporary file to hold the embedded resource
                            StreamResourceInfo resourceStream = Application.GetResourceStream(new Uri("/Resources/Manual/garrovan_manual_en.pdf", UriKind.Relative));
                            // The PDF is written to a fixed name in the temp folder and
                            // overwritten on each use, so only one extracted copy exists.
                            string manualPath = Path.GetTempPath() + "garrovan_manual_en.pdf";

                            try
                            {
                                using (FileStream file = File.Create(manualPath))
                                {
                                    Stream stream = resourceStream.Stream;
                                    // Rewinds the resource stream so CopyTo writes the whole PDF
                                    // from its first byte.
                                    stream.Seek(0, SeekOrigin.Begin);
                                    stream.CopyTo(file);
                                }
                                // UseShellExecute makes the operating system open the PDF with the
                                // application associated with that file type, since a PDF is not
                                // an executable.
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(manualPath) { UseShellExecute = true });
                            }
                            catch (Exception)
                            {
                                // Fall back to an already extracted manual, if there is one
                                if (File.Exists(manualPath))
                                {
                                    // Reached when creating, copying or opening fails; an earlier
                                    // extracted copy at the same path is opened instead, and if
                                    // none exists the failure is swallowed without any message.
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(manualPath) { UseShellExecute = true });
                                }
                            }
                        });
                    });
                }
                return mHelpCommand;
            }
        }

        public ICommand LogoutCommand
        {
            get
            {
                if (mLogoutCommand == null)
                {
                    // Navigates to the login screen; OnUpdate then hides the whole header because
                    // the new state is a LoginViewModel.
                    mLogoutCommand = new RelayCommand(() =>
                    {
                        HandleExceptions(async () =>
                        {
                            var stateManager = SimpleIoc.Default.GetInstance<StateManager>();
                            var newState = new LoginViewModel();
                            await stateManager.NavigateAsync(newState);
                        });
                    });
                }
                return mLogoutCommand;
            }
        }

        public ICommand CloseButtonCommand
        {
            get
            {
                if (mCloseButtonCommand == null)
                {
                    mCloseButtonCommand = new RelayCommand(() =>
                    {
                        HandleExceptions(async () =>
                        {
                            var stateManager = SimpleIoc.Default.GetInstance<StateManager>();
                            var testModel = SimpleIoc.Default.GetInstance<TestModel>();

                            SubContentViewModel newState;
                            // ReturnToRecord is consumed here and reset to false, so the return to
                            // the record screen happens only once per visit to settings.
                            if (testModel.ReturnToRecord)
                            {       
                                testModel.ReturnToRecord = false;
                                newState = new RecordViewModel();
                            }
                            else
                            {
                                // Without the flag, closing always leads to the tests list.
                                newState = new TestsViewModel();
                            }

                             await stateManager.NavigateAsync(newState);
                        });
                    });
                }
                return mCloseButtonCommand;
            }
        }

        public ICommand LeftButtonCommand
        {
            get
            {
                if (mLeftButtonCommand == null)
                {
                    // Moves to the next valid test at a higher index. A test is skipped when it
                    // names a video that does not exist, or when its pressure data does not exist.
                    mLeftButtonCommand = new RelayCommand(() =>
                    {
                        HandleExceptions(async () =>
                        {
                            var stateManager = SimpleIoc.Default.GetInstance<StateManager>();
                            var testModel = SimpleIoc.Default.GetInstance<TestModel>();
                            var fileOperator = SimpleIoc.Default.GetInstance<IFileOperator>();

                            // Saved so the selection can be restored when the forward search finds
                            // no usable test.
                            int oldIndex = testModel.SelectedTestIndex;

                            //Search for left/right data 
                            bool dataOk = false;
                            TestBO selectedTest = null;

                            using (await stateManager.EnterBusyModeAsync())
                            {
                                // SelectedTestIndex itself is advanced during the search, so it
                                // ends one below the usable test. Example: index 2 of 6 tests;
                                // test 3 lacks pressure data so the index becomes 3; test 4
                                // passes, the loop breaks at index 3, and the increment further
                                // down selects 4. If the index already equals Count - 1 the loop
                                // does not run and dataOk stays false.
                                while (testModel.SelectedTestIndex < testModel.Tests.Count - 1)
                                {
                                    selectedTest = testModel.Tests[testModel.SelectedTestIndex + 1];
                                    if (selectedTest.VideoFilename != null && !fileOperator.CheckIfVideoExists(selectedTest))
                                    {
                                        testModel.SelectedTestIndex++;
                                    }
                                    else if (!fileOperator.CheckIfPressureDataExists(selectedTest))
                                    {
                                        testModel.SelectedTestIndex++;
                                    }
                                    else
                                    {
                                        dataOk = true;
                                        break;
                                    }
                                }
                            }

                            //Check if data is verified 
                            //If no valid data is found, return to the original test
                            if (!dataOk)
                            {
                                // The dialog reflects why the last examined test, the one at the
                                // end of the list, was rejected.
                                testModel.SelectedTestIndex = oldIndex;
                                if (selectedTest?.VideoFilename != null && !fileOperator.CheckIfVideoExists(selectedTest))
                                {
                                    //Open new DialogViewModel
                                    var diag = new DialogViewModel(Properties.Resources.TestDetail_MissingTitle,
                                        Properties.Resources.TestDetail_MissingVideo,
                                        Properties.Resources.Common_Ok, null, null);
                                    // ConfigureAwait(false) lets the continuation run off the UI
                                    // thread; that is harmless only because nothing but return
                                    // follows.
                                    await stateManager.ShowDialogAsync(diag).ConfigureAwait(false);
                                }
                                else if (!fileOperator.CheckIfPressureDataExists(selectedTest))
                                {
                                    //Open new DialogViewModel
                                    var diag = new DialogViewModel(Properties.Resources.TestDetail_MissingTitle,
                                        Properties.Resources.TestDetail_MissingData,
                                        Properties.Resources.Common_Ok, null, null);
                                    await stateManager.ShowDialogAsync(diag).ConfigureAwait(false);
                                }
                                return;
                            }

                            TestControlViewModel newState;

                            //Index of Model is accessed in the Control and as such it must be incremented here within busy mode
                            using (await stateManager.EnterBusyModeAsync())
                            {
                                // This single increment moves from the index left by the search
                                // onto the usable test found.
                                testModel.SelectedTestIndex++;
                                newState = new TestControlViewModel();
                            }

                            await stateManager.NavigateAsync(newState);
                        });
                    });
                }
                return mLeftButtonCommand;
            }
        }

        public ICommand RightButtonCommand
        {
            get
            {
                if (mRightButtonCommand == null)
                {
                    // Mirror of LeftButtonCommand that searches toward lower indices with the same
                    // video and pressure-data checks.
                    mRightButtonCommand = new RelayCommand(() =>
                    {
                        HandleExceptions(async () =>
                        {
                            var stateManager = SimpleIoc.Default.GetInstance<StateManager>();
                            var testModel = SimpleIoc.Default.GetInstance<TestModel>();
                            var fileoperator = SimpleIoc.Default.GetInstance<IFileOperator>();

                            int oldIndex = testModel.SelectedTestIndex;

                            //Search for left/right Data 
                            bool dataOk = false;
                            TestBO selectedTest = null;

                            using (await stateManager.EnterBusyModeAsync())
                            {
                                // As in the forward search, the index stops one above the usable
                                // test. Example: index 4; test 3 names a missing video so the
                                // index becomes 3; test 2 passes, the loop breaks at index 3, and
                                // the decrement below selects 2.
                                while (testModel.SelectedTestIndex > 0)
                                {
                                    selectedTest = testModel.Tests[testModel.SelectedTestIndex - 1];
                                    if (selectedTest.VideoFilename != null && !fileoperator.CheckIfVideoExists(selectedTest))
                                    {
                                        testModel.SelectedTestIndex--;
                                    }
                                    else if (!fileoperator.CheckIfPressureDataExists(selectedTest))
                                    {
                                        testModel.SelectedTestIndex--;
                                    }
                                    else
                                    {
                                        dataOk = true;
                                        break;
                                    }
                                }
                            }

                            //Check if data is verified 
                            //If no valid data is found, return to the original test
                            if (!dataOk)
                            {
                                // Restores the original selection before reporting why the last
                                // examined test, the one at index 0, was rejected.
                                testModel.SelectedTestIndex = oldIndex;
                                if (selectedTest.VideoFilename != null && !fileoperator.CheckIfVideoExists(selectedTest))
                                {
                                    //Open new DialogViewModel
                                    var diag = new DialogViewModel(Properties.Resources.TestDetail_MissingTitle,
                                        Properties.Resources.TestDetail_MissingVideo,
                                        Properties.Resources.Common_Ok, null, null);
                                    await stateManager.ShowDialogAsync(diag).ConfigureAwait(false);
                                }
                                else if (!fileoperator.CheckIfPressureDataExists(selectedTest))
                                {
                                    //Open new DialogViewModel
                                    var diag = new DialogViewModel(Properties.Resources.TestDetail_MissingTitle,
                                        Properties.Resources.TestDetail_MissingData,
                                        Properties.Resources.Common_Ok, null, null);
                                    await stateManager.ShowDialogAsync(diag).ConfigureAwait(false);
                                }
                                return;
                            }

                            TestControlViewModel newState;

                            //Index of Model is accessed in the Control and as such it must be decremented here within busy mode
                            using (await stateManager.EnterBusyModeAsync())
                            {
                                // After a successful search the index is at least 1, so the
                                // decrement always happens here and can never make the index
                                // negative.
                                if (testModel.SelectedTestIndex > 0)
                                {
                                    testModel.SelectedTestIndex--;
                                }
                                newState = new TestControlViewModel();
                            }

                            await stateManager.NavigateAsync(newState);
                        });
                    });
                }
                return mRightButtonCommand;
            }
        }

        /// <summary>
        /// Gives "FIRST LAST" in invariant upper case, or the upper-cased localized placeholder
        /// when the test has no patient.
        /// </summary>
        private static string GetFormattedClientName(TestBO test)
        {
            return test.Patient == null
                       ? Resources.TestDetail_NoPatientAssigned.ToUpperInvariant()
                       :
                           (test.Patient.FirstName + " " + test.Patient.LastName).ToUpperInvariant();
        }

        /// <summary>
        /// Gives "SSN (birthday)", with the birthday formatted by the resource pattern in invariant
        /// culture; empty when the test has no patient.
        /// </summary>
        private static string GetFormattedClientDetails(TestBO test)
        {
            return test.Patient == null
                    ? string.Empty
                    : (test.Patient.SSN + " (" +
                       test.Patient.Birthday.ToString(Resources.Date_String_Format, CultureInfo.InvariantCulture) + ")");
        }

        /// <summary>
        /// In compare mode only the test date and time are shown, to fit two columns; otherwise
        /// they follow the localized subtitle and a space.
        /// </summary>
        private static string GetFormattedTestDetails(TestBO test, bool isComparing)
        {
            return isComparing
                       ? test.Date.ToString(Resources.DateTime_String_Format, CultureInfo.InvariantCulture) ?? ""
                       : Resources.TestDetail_SubTitle + " " + test.Date.ToString(Resources.DateTime_String_Format, CultureInfo.InvariantCulture);
        }

        // contains everything that has to be updated whenever the state changes
        private void OnUpdate(INavigationState state)
        {
            // A null state is ignored and the header keeps its previous values.
            if(state == null)
                return;

            // Defaults: header visible and no section active, so any state not matched below
            // leaves every section flag false.
            bool isHeaderVisible = true;
            bool isAnalysisActive = false;
            bool isRecordActive = false;
            bool isSettingActive = false;
            bool isTestDetailActive = false;

            var testModel = SimpleIoc.Default.GetInstance<TestModel>();

            switch (state)
            {
                case LoginViewModel _:
                    isHeaderVisible = false;
                    break;

                case TestsViewModel _:
                    isAnalysisActive = true;
                    break;

                case RecordViewModel _:
                    isRecordActive = true;
                    break;

                case SettingsViewModel _:
                    isSettingActive = true;
                    break;

                case TestControlViewModel _:

                    // Compare mode shows both selected tests side by side, with the left test in
                    // the plain fields and the right test in the B fields, and turns off both
                    // neighbour buttons.
                    if (testModel.IsCompare)
                    {
                        IsComparing = true;
                        IsLeftButtonEnabled = false;
                        IsRightButtonEnabled = false;

                        TestBO testLeft = testModel.Tests[testModel.SelectedCompareIndexLeft];
                        TestBO testRight = testModel.Tests[testModel.SelectedCompareIndexRight];

                        // This break leaves the switch early, so isTestDetailActive stays false
                        // and the header text keeps its old values while the flags below are still
                        // applied.
                        if (testLeft == null || testRight == null)
                        {
                            Debugger.Break();
                            break;
                        }

                        PatientName = GetFormattedClientName(testLeft);
                        PatientDetails = GetFormattedClientDetails(testLeft);
                        TestDetails = GetFormattedTestDetails(testLeft, IsComparing);

                        PatientNameB = GetFormattedClientName(testRight);
                        PatientDetailsB = GetFormattedClientDetails(testRight);
                        TestDetailsB = GetFormattedTestDetails(testRight, IsComparing);
                    }
                    else
                    {
                        IsComparing = false;

                        var selectedTest = testModel.Tests[testModel.SelectedTestIndex];
                        if (selectedTest == null)
                        {
                            Debugger.Break();
                            break;
                        }

                        // These conditions match the command searches. Example: 5 tests at index 0
                        // gives left enabled (0 < 4) and right disabled; at index 4 left is
                        // disabled and right is enabled.
                        IsLeftButtonEnabled = testModel.SelectedTestIndex < testModel.Tests.Count - 1;
                        IsRightButtonEnabled = testModel.SelectedTestIndex > 0;

                        PatientName = GetFormattedClientName(selectedTest);
                        PatientDetails = GetFormattedClientDetails(selectedTest);
                        TestDetails = GetFormattedTestDetails(selectedTest, IsComparing);
                    }

                    isTestDetailActive = true;
                    break;
            }

            // The flags are assigned after the switch so every state, matched or not, resets all
            // four section flags together.
            HeaderVisibility = isHeaderVisible ? Visibility.Visible : Visibility.Collapsed;
            IsAnalysisActive = isAnalysisActive;
            IsRecordActive = isRecordActive;
            IsSettingActive = isSettingActive;
            IsTestDetailActive = isTestDetailActive;

            // The username is shown only on the tests, record and settings screens, and hidden on
            // test detail and login.
            IsUsernameActive = IsAnalysisActive || IsRecordActive || IsSettingActive;

            UpdateUserName();

            // The back label follows the same ReturnToRecord flag that CloseButtonCommand uses to
            // pick its destination.
            if (testModel.ReturnToRecord)
            {
                BackPath = Resources.Navigate_ToRecord;
            }
            else
            {
                BackPath = Resources.Navigate_ToAnalyze;
            }
        }

        private void UpdateIcon()
        {
            // Sole events can arrive on a thread other than the UI thread, so the method calls
            // itself again through a synchronous Dispatcher.Invoke and returns, and bound
            // properties change only on the UI thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    UpdateIcon();
                });
                return;
            }

            var soleModel = SimpleIoc.Default.GetInstance<SoleModel>();
            SoleConnectionState state = soleModel.DisplayedConnectionState;
            ISoleDeviceStatus sole = soleModel.SoleDeviceStatus;

            // Without a connection the Bluetooth-off icon is shown and the tooltip is disabled;
            // the old tooltip text stays in place but is no longer shown.
            if (state != SoleConnectionState.Connected)
            {
                BatteryIconKind = PackIconKind.BluetoothOff;
                BatteryToolTipEnabled = false;
                return;
            }
            
            // Connected but no status received yet gives the unknown-battery icon.
            if (sole == null)
            {
                BatteryIconKind = PackIconKind.BatteryUnknown;
                BatteryToolTipEnabled = false;
                return;
            }

            // The weaker side decides the icon. Steps are mostly 10 wide, and each value is shown
            // with the next higher step: left 47 and right 83 give 47, which fails < 40 and passes
            // < 50, so Battery50 is shown; 3 gives the outline icon and 95 the full battery icon.
            double minBattery = Math.Min(sole.BatteryLeft, sole.BatteryRight);

            if (minBattery < 5)
                BatteryIconKind = PackIconKind.BatteryOutline;
            else if (minBattery < 10)
                BatteryIconKind = PackIconKind.Battery10;
            else if (minBattery < 20)
                BatteryIconKind = PackIconKind.Battery20;
            else if (minBattery < 30)
                BatteryIconKind = PackIconKind.Battery30;
            else if (minBattery < 40)
                BatteryIconKind = PackIconKind.Battery40;
            else if (minBattery < 50)
                BatteryIconKind = PackIconKind.Battery50;
            else if (minBattery < 60)
                BatteryIconKind = PackIconKind.Battery60;
            else if (minBattery < 70)
                BatteryIconKind = PackIconKind.Battery70;
            else if (minBattery < 80)
                BatteryIconKind = PackIconKind.Battery80;
            else if (minBattery < 90)
                BatteryIconKind = PackIconKind.Battery90;
            else
                BatteryIconKind = PackIconKind.Battery;

            // The tooltip lists both sides separately, one per line, even though the icon uses
            // only the lower one.
            string left = $"{Resources.Common_Left}: {sole.BatteryLeft} %";
            string right = $"{Resources.Common_Right}: {sole.BatteryRight} %";
            BatteryToolTip = left + "\n" + right;
            BatteryToolTipEnabled = true;
        }

        private void UpdateUserName()
        {
            // Username becomes null when no user is logged in.
            Username = SimpleIoc.Default.GetInstance<AuthenticationModel>().User?.DisplayName;
        }

        public override async Task OnResumeAsync()
        {
            // Handlers are registered with this instance as key so Unregister(this) can remove
            // them. Nothing is refreshed on resume itself: header, icon and name update only when
            // the next event arrives.
            SimpleIoc.Default.GetInstance<StateManager>().CurrentNavigationStateEvent.Register(this, OnUpdate);

            SoleModel soleModel = SimpleIoc.Default.GetInstance<SoleModel>();
            soleModel.ConnectionStateEvent.Register(this, (SoleConnectionState s) => UpdateIcon());
            soleModel.SoleDeviceStatusEvent.Register(this, (ISoleDeviceStatus s) => UpdateIcon());

            // Plain event subscription: calling OnResumeAsync twice without OnSuspendAsync in
            // between would attach UpdateUserName twice.
            SimpleIoc.Default.GetInstance<AuthenticationModel>().UserChanged += UpdateUserName;
        }

        public override async Task OnSuspendAsync()
        {
            // Undoes every subscription made in OnResumeAsync so a suspended header stops reacting
            // to navigation, sole and user events.
            SimpleIoc.Default.GetInstance<StateManager>().CurrentNavigationStateEvent.Unregister(this);
            SoleModel soleModel = SimpleIoc.Default.GetInstance<SoleModel>();
            soleModel.ConnectionStateEvent.Unregister(this);
            soleModel.SoleDeviceStatusEvent.Unregister(this);

            SimpleIoc.Default.GetInstance<AuthenticationModel>().UserChanged -= UpdateUserName;
        }
    }
}
