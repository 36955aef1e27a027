/*
 * Backs a WPF settings page. It exposes persisted application settings as bindable properties and
 * commands: sensor activation and sample periods, OSC target, storage path, institute, language
 * and the record-start sound. It also keeps the camera list and one view model per connected sole.
 * Most flag and number properties read and write Properties.Settings.Default directly and save on
 * each change, while the text-entry "Label" properties keep the raw typed text and forward only
 * parsed, range-checked values to the settings. OnResumeAsync must run when the view is shown:
 * under the StateManager busy mode it captures the language, reloads the editable fields and
 * cameras, resumes the soles, runs auto-connect and starts scanning, which subscribes
 * OnDevicesChanged so Soles is rebuilt whenever SoleModel.Devices changes. OnSuspendAsync reverses
 * this by unsubscribing, stopping scanning and suspending each sole.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.WindowsAPICodePack.Dialogs;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.Base.FileOperator;
using dorviVo.Base.SoleConnector;
using dorviVo.Base.Utils;
using dorviVo.App.Models;
using dorviVo.App.Utils;
using dorviVo.App.Utils.FileOperators;
using dorviVo.App.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Reflection;
using System.Windows;
using dorviVo.App.Utils.StateManager;

namespace dorviVo.App.ViewModels
{
    /// <summary>
    /// Derives from BaseViewModel for RaisePropertyChanged, HandleExceptions and the resume and
    /// suspend hooks overridden below; it holds no service references and resolves SoleModel,
    /// CameraModel, StateManager and the others through SimpleIoc.Default at each use.
    /// </summary>
    class GeneralSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Language read from configuration at the start of each OnResumeAsync; the Language setter
        /// compares every new choice against it to decide whether to show the change-view hint, so
        /// picking this value again hides the hint.
        /// </summary>
        private AppLanguage languageAtViewResumed;

        /// <summary>
        /// Backing field for SelectedCamera; holds the pair bound by the view, while the camera
        /// itself is also pushed into CameraModel by the setter.
        /// </summary>
        private KeyValuePair<DirectShowCamera, string> mSelectedCamera;
        /// <summary>
        /// Choices for the camera picker; after ReloadCameras the first entry has a null Key and
        /// the localized no-camera label, followed by one entry per camera with its Name as display
        /// text, added in one AddRange call.
        /// </summary>
        public SmartObservableCollection<KeyValuePair<DirectShowCamera, string>> Cameras { get; } = new SmartObservableCollection<KeyValuePair<DirectShowCamera, string>>();

        /// <summary>
        /// One SoleViewModel per device in SoleModel.Devices, rebuilt wholesale by OnDevicesChanged
        /// rather than patched item by item.
        /// </summary>
        public ObservableCollection<SoleViewModel> Soles { get; } = new ObservableCollection<SoleViewModel>();

        /// <summary>
        /// While false, which is its initial value, edits to the pressure sample period label are
        /// copied into the acceleration sample period label, so acceleration follows pressure;
        /// nothing copies in the other direction.
        /// </summary>
        private bool mMultiDataTypeEnabled;

        /// <summary>
        /// Raw text behind the OSC and sample-period Label properties: each keeps exactly what was
        /// typed, even text that fails to parse, while only valid values reach Properties.Settings.
        /// </summary>
        private string mOSCIPAddressLabel;
        private string mOSCPortLabel;
        private string mPressureSamplePeriodLabel;
        /// <summary>
        /// The frequency label fields hold text computed by the period label setters from 1000
        /// divided by the period, not user input.
        /// </summary>
        private string mPressureSampleFrequencyLabel;
        private string mAccelerationSamplePeriodLabel;
        private string mAccelerationSampleFrequencyLabel;
        private string mGyroSamplePeriodLabel;
        private string mGyroSampleFrequencyLabel;
        private string mMagnSamplePeriodLabel;
        private string mMagnSampleFrequencyLabel;
        /// <summary>
        /// Display copy of the storage path; the persisted value is Settings.StoragePath and is
        /// copied in by ReloadStoragePath.
        /// </summary>
        private string mStoragePath;
        /// <summary>
        /// Display copy of the institute; unlike StoragePath, its setter writes straight through to
        /// the settings.
        /// </summary>
        private string mInstitute;
        private AppLanguage mLanguage;

        /// <summary>
        /// Starts empty so no language hint shows until the Language setter sees a choice that
        /// differs from the language at resume.
        /// </summary>
        private string mLanguageChangedText = "";

        /// <summary>
        /// Nothing is loaded here; settings, cameras and soles are read in OnResumeAsync each time
        /// the view is shown, so values reflect changes made elsewhere between visits.
        /// </summary>
        public GeneralSettingsViewModel()
        {

        }

        /// <summary>
        /// All work runs inside the StateManager busy mode, which ends when the using block
        /// disposes the lock, also when a step throws.
        /// </summary>
        public override async System.Threading.Tasks.Task OnResumeAsync()
        {
            using (var busyModeLock = await SimpleIoc.Default.GetInstance<StateManager>().EnterBusyModeAsync())
            {
                // Captured before ReloadLanguage so that the Language setter, given this same
                // configured value, clears the hint instead of showing it.
                languageAtViewResumed = App.getAppLanguageFromConfig();

                // ReloadDataConfig assigns through the label and flag setters, which parse text,
                // save settings and recompute frequency labels, so reloading also writes the
                // persisted settings.
                ReloadDataConfig();
                ReloadCameras();
                ReloadStoragePath();
                ReloadInstitute();
                ReloadLanguage();

                // Resumes the sole view models kept from the previous visit before RestartScanning
                // below rebuilds the list from the current devices.
                foreach (var sole in Soles)
                {
                    await sole.OnResumeAsync().ConfigureAwait(true);
                }

                // Auto-connect is awaited before RestartScanning, so its
                // StartScanningIfDisconnected call runs only after any connection made here.
                await SimpleIoc.Default.GetInstance<SoleModel>().HandleAutoConnectAsync().ConfigureAwait(true);

                // A false result from the first attempt leads to exactly one further attempt whose
                // result is not checked. With ConfigureAwait(false) the retry may run off the UI
                // thread; OnDevicesChanged dispatches itself back, so Soles still changes on the
                // UI thread.
                if (!(await RestartScanning().ConfigureAwait(false)))
                {
                    // restart scanning to resume notify cycle
                    await RestartScanning().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs when the view is left; the hint is cleared first because the language change takes
        /// effect once the view changes.
        /// </summary>
        public override async System.Threading.Tasks.Task OnSuspendAsync()
        {
            //// Changes in Language should get applied after navigation away from this view.
            //// To indicate that this happened the "Change view to apply language" text is hidden.
            LanguageChangedText = "";

            // Unsubscribing first, before the busy lock is taken, stops device changes from
            // rebuilding Soles while the soles are suspended below; RestartScanning subscribes
            // again on the next resume.
            var soleModel = SimpleIoc.Default.GetInstance<SoleModel>();
            soleModel.Devices.CollectionChanged -= OnDevicesChanged;

            using (var busyModeLock = await SimpleIoc.Default.GetInstance<StateManager>().EnterBusyModeAsync())
            {
                // Scanning is stopped before any sole is suspended, so no new device arrives
                // during the loop.
                await soleModel.StopScanningAsync().ConfigureAwait(false);

                foreach (var sole in Soles)
                {
                    await sole.OnSuspendAsync().ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Rebuilds Soles from SoleModel.Devices; sender and e are ignored, which lets
        /// RestartScanning pass nulls to force an initial build. Being async void, it returns to
        /// the caller at its first await and any later exception is not handed back to that caller.
        /// </summary>
        private async void OnDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var dispatcher = Application.Current.Dispatcher;
            // Soles is bound to the UI, so when this is raised on another thread the handler
            // re-enters itself on the dispatcher with the same arguments and returns; Invoke
            // blocks only until that call reaches its first await.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.Invoke(() => { OnDevicesChanged(sender, e); });
                return;
            }

            // Each old view model is suspended before the list is cleared, so a dropped view model
            // does not stay resumed.
            foreach (var oldSole in Soles)
            {
                await oldSole.OnSuspendAsync().ConfigureAwait(true);
            }
            Soles.Clear();
            var devices = SimpleIoc.Default.GetInstance<SoleModel>().Devices;
            // Each new view model is added and then resumed before the next device is handled;
            // with three devices the loop creates, adds and resumes them one at a time in device
            // order.
            foreach (var device in devices)
            {
                var viewModel = new SoleViewModel(device);
                Soles.Add(viewModel);
                await viewModel.OnResumeAsync().ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Asks CameraModel to re-enumerate its cameras, rebuilds Cameras from the result and
        /// restores the selection that the model reports.
        /// </summary>
        void ReloadCameras()
        {
            Cameras.Clear();
            // Placeholder pair with a null camera, so "no camera" is an ordinary choice in the
            // list and selecting it clears the model's camera.
            var noCamera = new KeyValuePair<DirectShowCamera, string>(null, Resources.Settings_NoCamera);
            Cameras.Add(noCamera);

            var cameraModel = SimpleIoc.Default.GetInstance<CameraModel>();
            cameraModel.ReloadCameras();

            Cameras.AddRange(cameraModel.Cameras.Select(c => new KeyValuePair<DirectShowCamera, string>(c, c.Name)));

            // A model with no selected camera maps to the placeholder; assigning it pushes null
            // back into CameraModel.SelectedCamera.
            if (cameraModel.SelectedCamera == null)
            {
                SelectedCamera = noCamera;
                return;
            }

            // A fresh pair is built from the model's selected camera and its Name; the setter then
            // writes that same camera back to CameraModel.
            SelectedCamera = new KeyValuePair<DirectShowCamera, string>(cameraModel.SelectedCamera, cameraModel.SelectedCamera.Name);
        }

        /// <summary>
        /// Returns the bool from SoleModel.StartScanningIfDisconnected after making sure
        /// OnDevicesChanged is subscribed and Soles matches the current devices.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> RestartScanning()
        {
            var soleModel = SimpleIoc.Default.GetInstance<SoleModel>();
            // Removing before adding keeps exactly one subscription however often this runs;
            // removing a handler that is not attached has no effect on a C# event.
            soleModel.Devices.CollectionChanged -= OnDevicesChanged;
            soleModel.Devices.CollectionChanged += OnDevicesChanged;
            // Builds Soles from devices already present, since CollectionChanged reports only
            // later changes.
            OnDevicesChanged(null, null);
            var startScanningTask = soleModel.StartScanningIfDisconnected();

            // Result is read after the await, so the task has already completed and reading it
            // does not block.
            await startScanningTask.ConfigureAwait(false);
            return startScanningTask.Result;
        }

        private void ReloadStoragePath()
        {
            StoragePath = Properties.Settings.Default.StoragePath;
        }

        private void ReloadInstitute()
        {
            Institute = Properties.Settings.Default.Institute;
        }

        /// <summary>
        /// Fills the sensor and OSC fields either with fixed defaults or with stored settings,
        /// depending on the app variant and on OSC availability.
        /// </summary>
        private void ReloadDataConfig()
        {
            // IsDataConfigAvailable is true only for the Special app variant; other variants get
            // pressure on, the other sensors off, OSC on and a period of 16 for every sensor, each
            // written and saved through the setters.
            if (IsDataConfigAvailable == false)
            {
                //activate pressure and acceleration sensors by default 
                //if they will be initialized nothing is changed
                //if they will not be initialized they will be used as fallback
                IsPressureActivated = true;
                // Pressure is set true before acceleration is set false; the pressure setter's
                // fallback reacts only to pressure being switched off, so this order leaves
                // pressure active.
                IsAccelerationActivated = false;
                IsGyroActivated = false;
                IsMagnActivated = false;

                // Activate OSC for dwa data
                IsOSCActivated = true;

                // Passing "16" through the label setter saves 16 as the period and sets the
                // frequency label to 1000 / 16 = "62.50"; with MultiDataTypeEnabled false it also
                // copies "16" into the acceleration label, so the next assignment finds it
                // unchanged and returns early.
                PressureSamplePeriodLabel = ((uint)16).ToString("D", CultureInfo.InvariantCulture);
                AccelerationSamplePeriodLabel = ((uint)16).ToString("D", CultureInfo.InvariantCulture);
                GyroSamplePeriodLabel = ((uint)16).ToString("D", CultureInfo.InvariantCulture);
                MagnSamplePeriodLabel = ((uint)16).ToString("D", CultureInfo.InvariantCulture);
            }
            else
            {
                // Stored periods are shown as plain decimal text and their frequency labels are
                // recomputed; the pressure label first copies itself into the acceleration label,
                // and the following assignment replaces that with the stored acceleration period.
                // A stored value outside 4 to 65535 is shown but leaves its frequency label as it
                // was.
                PressureSamplePeriodLabel = Settings.Default.PressureSamplePeriod.ToString("D", CultureInfo.InvariantCulture);
                AccelerationSamplePeriodLabel = Settings.Default.AccelerationSamplePeriod.ToString("D", CultureInfo.InvariantCulture);
                GyroSamplePeriodLabel = Settings.Default.GyroSamplePeriod.ToString("D", CultureInfo.InvariantCulture);
                MagnSamplePeriodLabel = Settings.Default.MagnSamplePeriod.ToString("D", CultureInfo.InvariantCulture);
            }

            // IsOSCConfigAvailable returns false, so the loopback address and port 12345 are
            // assigned through the label setters, which validate and save them.
            if (IsOSCConfigAvailable == false)
            {
                OSCIPAddressLabel = "127.0.0.1";
                OSCPortLabel = ((uint)12345).ToString("D", CultureInfo.InvariantCulture);
            }
            else if (IsOSCConfigAvailable == true)
            {
                OSCIPAddressLabel = Settings.Default.OSCIPAddress;
                OSCPortLabel = Settings.Default.OSCPort.ToString("D", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Assigns the configured language; since languageAtViewResumed came from the same source,
        /// the setter, if the value differs from the current one, clears LanguageChangedText rather
        /// than showing the hint.
        /// </summary>
        private void ReloadLanguage()
        {
            Language = App.getAppLanguageFromConfig();
        }

        /// <summary>
        /// Every set forwards the pair's Key to CameraModel.SelectedCamera, null for the
        /// placeholder, and raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public KeyValuePair<DirectShowCamera, string> SelectedCamera
        {
            get { return mSelectedCamera; }
            set
            {
                mSelectedCamera = value;
                SimpleIoc.Default.GetInstance<CameraModel>().SelectedCamera = value.Key;
                RaisePropertyChanged(nameof(SelectedCamera));
            }
        }

        public bool MultiDataTypeEnabled
        {
            get { return mMultiDataTypeEnabled; }
            set
            {
                if (value == mMultiDataTypeEnabled)
                {
                    return;
                }

                mMultiDataTypeEnabled = value;
                RaisePropertyChanged(nameof(MultiDataTypeEnabled));
            }
        }

        /// <summary>
        /// True only when the registered IAppVariant reports the Special variant; queried again on
        /// every read.
        /// </summary>
        public bool IsDataConfigAvailable => SimpleIoc.Default.GetInstance<dorviVo.Base.Utils.IAppVariant>().IsAppVariant(AppVariantType.Special);

        public bool IsOSCConfigAvailable => false;

        //Pressure
        public bool IsPressureActivated
        {
            get
            {
                return Properties.Settings.Default.IsPressureActivated;
            }
            // Writes and saves the flag, then keeps pressure and acceleration from both being off:
            // switching pressure off while acceleration is off switches acceleration on through
            // its own setter, which saves and notifies before pressure's own notification.
            set
            {
                if (Properties.Settings.Default.IsPressureActivated == value)
                {
                    return;
                }
                Properties.Settings.Default.IsPressureActivated = value;
                Properties.Settings.Default.Save();
                // Example: acceleration false and pressure set to false gives false for both here,
                // so acceleration becomes true; pressure is set to true again by nothing in this
                // class.
                if (!IsPressureActivated && !IsAccelerationActivated)
                {
                    IsAccelerationActivated = true;
                }

                RaisePropertyChanged(nameof(IsPressureActivated));
            }
        }

        //OSC
        public bool IsOSCActivated
        {
            get
            {
                return Properties.Settings.Default.UseOSC;
            }
            // Like the other flags, reads go straight to Properties.Settings and a change is saved
            // at once; an unchanged value neither saves nor notifies.
            set
            {
                if (Properties.Settings.Default.UseOSC == value)
                {
                    return;
                }
                Properties.Settings.Default.UseOSC = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(IsOSCActivated));
            }
        }

        public string OSCIPAddressLabel
        {
            get
            {
                return mOSCIPAddressLabel;
            }
            // Stores the typed text unconditionally, then saves OSCIPAddress only if the text is
            // four dot-separated integers each within 0 to 255.
            set
            {
                if (mOSCIPAddressLabel == value)
                {
                    return;
                }
                mOSCIPAddressLabel = value;

                // Check for valid IP address
                try
                {
                    // "10.0.0" splits into three parts and is ignored without error; an empty or
                    // non-numeric part makes int.Parse throw, and null text makes Split throw,
                    // both swallowed by the catch.
                    string[] octets = value.Split(new char[] { '.' });

                    if (octets.Length == 4)
                    {
                        string canonicalIPAddress = "";

                        bool valid = true;
                        for (int i = 0; i < octets.Length; i++)
                        {
                            int octet = int.Parse(octets[i], CultureInfo.InvariantCulture);
                            if (octet < 0 || octet > 255)
                            {
                                valid = false;
                                break;
                            }

                            canonicalIPAddress += octet.ToString();

                            if (i < octets.Length - 1)
                            {
                                canonicalIPAddress += ".";
                            }
                        }

                        // Only a pass over all four octets saves; one out-of-range octet such as
                        // 256 leaves the stored address as it was.
                        if (valid)
                        {
                            OSCIPAddress = canonicalIPAddress;
                        }
                    }
                }
                catch
                {
                    // Bad IP address
                }

                // Notification fires for every text change, valid or not, so the field keeps
                // showing what was typed.
                RaisePropertyChanged(nameof(OSCIPAddressLabel));
            }
        }

        /// <summary>
        /// Persisted OSC target address; the label setter assigns it only after validation.
        /// </summary>
        public string OSCIPAddress
        {
            get
            {
                return Properties.Settings.Default.OSCIPAddress;
            }
            set
            {
                if (Properties.Settings.Default.OSCIPAddress == value)
                {
                    return;
                }
                Properties.Settings.Default.OSCIPAddress = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(OSCIPAddress));
            }
        }

        public string OSCPortLabel
        {
            get
            {
                return mOSCPortLabel;
            }
            // Accepts 0 to 65535: "8000" saves 8000, "70000" stays as unsaved text, and
            // non-numeric or overflowing text throws in int.Parse and is swallowed.
            set
            {
                if (mOSCPortLabel == value)
                {
                    return;
                }
                mOSCPortLabel = value;

                // Check for valid port
                try
                {
                    int port = int.Parse(value, CultureInfo.InvariantCulture);
                    if (port >= 0 && port <= 65535)
                    {
                        OSCPort = port;
                    }
                }
                catch
                {
                    // Bad port
                }

                RaisePropertyChanged(nameof(OSCPortLabel));
            }
        }

        public int OSCPort
        {
            get
            {
                return Properties.Settings.Default.OSCPort;
            }
            set
            {
                if (Properties.Settings.Default.OSCPort == value)
                {
                    return;
                }
                Properties.Settings.Default.OSCPort = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(OSCPort));
            }
        }

        public string PressureSamplePeriodLabel
        {
            get
            {
                return mPressureSamplePeriodLabel;
            }
            // Parses as unsigned, so "-5" throws and is ignored. Periods from 4 to 65535 are saved
            // and the frequency label becomes 1000 divided by the period with two decimals: "4"
            // gives "250.00", "16" gives "62.50", "1000" gives "1.00". Other values stay as
            // unsaved text.
            set
            {
                if (mPressureSamplePeriodLabel == value)
                {
                    return;
                }
                mPressureSamplePeriodLabel = value;

                try
                {
                    var samplePeriod = uint.Parse(value, CultureInfo.InvariantCulture);
                    if (samplePeriod >= 4 && samplePeriod <= 65535)
                    {
                        // The range check above keeps the cast to ushort from truncating.
                        PressureSamplePeriod = (ushort)samplePeriod;
                        PressureSampleFrequencyLabel = ((double)1000 / samplePeriod).ToString("F2", CultureInfo.InvariantCulture);

                        // Copies the raw text, not the parsed number, into the acceleration label,
                        // whose setter repeats the parse and range check; equal text makes that
                        // setter return at once.
                        if (MultiDataTypeEnabled == false)
                        {
                            AccelerationSamplePeriodLabel = mPressureSamplePeriodLabel;
                        }
                    }
                }
                catch
                {
                    //Bad Sample Period
                }

                RaisePropertyChanged(nameof(PressureSamplePeriodLabel));
            }
        }

        /// <summary>
        /// Persisted pressure period, set by the label setter; only a differing value is saved.
        /// </summary>
        public UInt16 PressureSamplePeriod
        {
            get
            {
                return Properties.Settings.Default.PressureSamplePeriod;
            }
            set
            {
                if (Properties.Settings.Default.PressureSamplePeriod == value)
                {
                    return;
                }
                Properties.Settings.Default.PressureSamplePeriod = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(PressureSamplePeriod));
            }
        }

        /// <summary>
        /// Display-only text produced by the period label setter; nothing parses it back.
        /// </summary>
        public string PressureSampleFrequencyLabel
        {
            get
            {
                return mPressureSampleFrequencyLabel;
            }
            set
            {
                if (mPressureSampleFrequencyLabel == value)
                {
                    return;
                }
                mPressureSampleFrequencyLabel = value;

                RaisePropertyChanged(nameof(PressureSampleFrequencyLabel));
            }
        }

        //Acceleration
        public bool IsAccelerationActivated
        {
            get
            {
                return Properties.Settings.Default.IsAccelerationActivated;
            }
            // Switching acceleration off here does not switch pressure on, so this path can leave
            // both off.
            set
            {
                if (Properties.Settings.Default.IsAccelerationActivated == value)
                {
                    return;
                }
                Properties.Settings.Default.IsAccelerationActivated = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(IsAccelerationActivated));
            }
        }

        public string AccelerationSamplePeriodLabel
        {
            get
            {
                return mAccelerationSamplePeriodLabel;
            }
            // Same parse, range and frequency rule as the pressure label but without copying
            // anywhere; also reached from the pressure label while MultiDataTypeEnabled is false.
            set
            {
                if (mAccelerationSamplePeriodLabel == value)
                {
                    return;
                }
                mAccelerationSamplePeriodLabel = value;

                try
                {
                    var samplePeriod = uint.Parse(value, CultureInfo.InvariantCulture);
                    if (samplePeriod >= 4 && samplePeriod <= 65535)
                    {
                        AccelerationSamplePeriod = (ushort)samplePeriod;
                        AccelerationSampleFrequencyLabel = ((double)1000 / samplePeriod).ToString("F2", CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                    //Bad Sample Period
                }
                RaisePropertyChanged(nameof(AccelerationSamplePeriodLabel));
            }
        }

        public UInt16 AccelerationSamplePeriod
        {
            get
            {
                return Properties.Settings.Default.AccelerationSamplePeriod;
            }
            set
            {
                if (Properties.Settings.Default.AccelerationSamplePeriod == value)
                {
                    return;
                }
                Properties.Settings.Default.AccelerationSamplePeriod = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(AccelerationSamplePeriod));
            }
        }

        public string AccelerationSampleFrequencyLabel
        {
            get
            {
                return mAccelerationSampleFrequencyLabel;
            }
            set
            {
                if (mAccelerationSampleFrequencyLabel == value)
                {
                    return;
                }
                mAccelerationSampleFrequencyLabel = value;

                RaisePropertyChanged(nameof(AccelerationSampleFrequencyLabel));
            }
        }

        //Gyro
        public bool IsGyroActivated
        {
            get
            {
                return Properties.Settings.Default.IsGyroActivated;
            }
            set
            {
                if (Properties.Settings.Default.IsGyroActivated == value)
                {
                    return;
                }
                Properties.Settings.Default.IsGyroActivated = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(IsGyroActivated));
            }
        }

        public string GyroSamplePeriodLabel
        {
            get
            {
                return mGyroSamplePeriodLabel;
            }
            // Same rule as the other period labels: 4 to 65535 saves the period and sets
            // GyroSampleFrequencyLabel to 1000 divided by it, so "8" gives "125.00".
            set
            {
                if (mGyroSamplePeriodLabel == value)
                {
                    return;
                }
                mGyroSamplePeriodLabel = value;

                try
                {
                    var samplePeriod = uint.Parse(value, CultureInfo.InvariantCulture);
                    if (samplePeriod >= 4 && samplePeriod <= 65535)
                    {
                        GyroSamplePeriod = (ushort)samplePeriod;
                        GyroSampleFrequencyLabel = ((double)1000 / samplePeriod).ToString("F2", CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                    //Bad Sample Period
                }
                RaisePropertyChanged(nameof(GyroSamplePeriodLabel));
            }
        }

        public UInt16 GyroSamplePeriod
        {
            get
            {
                return Properties.Settings.Default.GyroSamplePeriod;
            }
            set
            {
                if (Properties.Settings.Default.GyroSamplePeriod == value)
                {
                    return;
                }
                Properties.Settings.Default.GyroSamplePeriod = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(GyroSamplePeriod));
            }
        }

        public string GyroSampleFrequencyLabel
        {
            get
            {
                return mGyroSampleFrequencyLabel;
            }
            set
            {
                if (mGyroSampleFrequencyLabel == value)
                {
                    return;
                }
                mGyroSampleFrequencyLabel = value;

                RaisePropertyChanged(nameof(GyroSampleFrequencyLabel));
            }
        }

        //Magnetometer
        public bool IsMagnActivated
        {
            get
            {
                return Properties.Settings.Default.IsMagnActivated;
            }
            set
            {
                if (Properties.Settings.Default.IsMagnActivated == value)
                {
                    return;
                }
                Properties.Settings.Default.IsMagnActivated = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(IsMagnActivated));
            }
        }

        public string MagnSamplePeriodLabel
        {
            get
            {
                return mMagnSamplePeriodLabel;
            }
            // Same rule again: "20" saves 20 and gives "50.00", while "3" or "abc" stays as
            // unsaved text.
            set
            {
                if (mMagnSamplePeriodLabel == value)
                {
                    return;
                }
                mMagnSamplePeriodLabel = value;

                try
                {
                    var samplePeriod = uint.Parse(value, CultureInfo.InvariantCulture);
                    if (samplePeriod >= 4 && samplePeriod <= 65535)
                    {
                        MagnSamplePeriod = (ushort)samplePeriod;
                        MagnSampleFrequencyLabel = ((double)1000 / samplePeriod).ToString("F2", CultureInfo.InvariantCulture);
                    }
                }
                catch
                {
                    //Bad Sample Period
                }
                RaisePropertyChanged(nameof(MagnSamplePeriodLabel));
            }
        }

        public UInt16 MagnSamplePeriod
        {
            get
            {
                return Properties.Settings.Default.MagnSamplePeriod;
            }
            set
            {
                if (Properties.Settings.Default.MagnSamplePeriod == value)
                {
                    return;
                }
                Properties.Settings.Default.MagnSamplePeriod = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(MagnSamplePeriod));
            }
        }

        public string MagnSampleFrequencyLabel
        {
            get
            {
                return mMagnSampleFrequencyLabel;
            }
            set
            {
                if (mMagnSampleFrequencyLabel == value)
                {
                    return;
                }
                mMagnSampleFrequencyLabel = value;

                RaisePropertyChanged(nameof(MagnSampleFrequencyLabel));
            }
        }
        /// <summary>
        /// Read straight from settings, so it needs no reload on resume; flipped by
        /// RecordStartSoundActiveToggleCommand.
        /// </summary>
        public bool IsRecordStartSoundActivated
        {
            get
            {
                return Properties.Settings.Default.IsRecordStartSoundActivated;
            }
            set
            {
                if (Properties.Settings.Default.IsRecordStartSoundActivated == value)
                {
                    return;
                }
                Properties.Settings.Default.IsRecordStartSoundActivated = value;
                Properties.Settings.Default.Save();

                RaisePropertyChanged(nameof(IsRecordStartSoundActivated));
            }
        }

        public string StoragePath
        {
            get
            {
                return mStoragePath;
            }
            // Only changes the shown value; ChangeStoragePathCommand saves the path first and then
            // ReloadStoragePath copies it back here.
            set
            {
                if (mStoragePath == value)
                {
                    return;
                }

                mStoragePath = value;
                RaisePropertyChanged(nameof(StoragePath));
            }
        }

        public string Institute
        {
            get
            {
                return mInstitute;
            }
            // Notifies first and then saves, so each accepted edit is persisted immediately.
            set
            {
                if (mInstitute == value)
                {
                    return;
                }

                mInstitute = value;
                RaisePropertyChanged(nameof(Institute));

                Properties.Settings.Default.Institute = Institute;
                Properties.Settings.Default.Save();
            }
        }

        public bool IsAddressSettingAvailable => false;

        public AppLanguage Language
        {
            get
            {
                return mLanguage;
            }
            // Saves the enum name, applies it through App.SetAppLanguage and sets the hint in the
            // newly chosen language when it differs from the language at resume. Example: resumed
            // in English, picking German shows the German hint; picking English again clears it.
            set
            {
                if (mLanguage == value)
                {
                    return;
                }

                mLanguage = value;
                RaisePropertyChanged(nameof(Language));

                Properties.Settings.Default.Language = Language.ToString();
                Properties.Settings.Default.Save();

                //// Changes in Language should (only) get applied after navigation twice back.
                //// To indicate that this happend the "Change view to apply language" text is shown.
                App.SetAppLanguage(mLanguage);
                if (mLanguage != languageAtViewResumed)
                {
                    switch (mLanguage)
                    {
                        // Any language other than German gets the English text, since default
                        // shares the English case.
                        default:
                        case AppLanguage.English: LanguageChangedText = "(Change view to apply language)"; break;
                        case AppLanguage.German: LanguageChangedText = "(Ansicht wechseln um Sprache zu übernehmen)"; break;
                    }
                }
                else
                {
                    LanguageChangedText = "";
                }
            }
        }

        public string LanguageChangedText
        {
            get
            {
                return mLanguageChangedText;
            }
            set
            {
                if (mLanguageChangedText == value)
                {
                    return;
                }

                mLanguageChangedText = value;
                RaisePropertyChanged(nameof(LanguageChangedText));
            }
        }

        /// <summary>
        /// Inserts the localized product name into the Settings_About_Title format; computed on
        /// each read.
        /// </summary>
        public string AboutTitle => string.Format(CultureInfo.InvariantCulture, Resources.Settings_About_Title, SimpleIoc.Default.GetInstance<IAppVariant>().GetProductNameLocalized());
        
        public string AboutContent
        {
            get
            {
                var programVersion = typeof(App).Assembly.GetName().Version.ToString();
                var licenseModel = SimpleIoc.Default.GetInstance<LicenseModel>();
                var licenseeName = licenseModel.UsedLicense.LicenseeName;
                var licenseeAddress = licenseModel.UsedLicense.LicenseeAddress;
                var licenseText = licenseModel.UsedLicense.Text;
                // Arguments fill the format's placeholders in order: version as {0}, licensee name
                // {1}, address {2}, license text {3}; the license is read from LicenseModel on
                // each read.
                return string.Format(CultureInfo.InvariantCulture, Resources.Settings_About_Content, programVersion, licenseeName, licenseeAddress, licenseText);
            }
        }

        /// <summary>
        /// Commands are created on first read and cached, so every binding gets the same instance.
        /// </summary>
        private ICommand mReloadSensorListCommand;
        public ICommand ReloadSensorListCommand
        {
            get
            {
                if (mReloadSensorListCommand == null)
                {
                    mReloadSensorListCommand = new RelayCommand(() =>
                    {
                        // Rebuilds Soles and starts scanning on demand; the bool result is not
                        // used here.
                        HandleExceptions(async () => await RestartScanning().ConfigureAwait(true));
                    });
                }
                return mReloadSensorListCommand;
            }
        }

        private ICommand mReloadCamerasCommand;
        public ICommand ReloadCamerasCommand
        {
            get
            {
                if (mReloadCamerasCommand == null)
                {
                    mReloadCamerasCommand = new RelayCommand(() =>
                    {
                        // Re-enumerates cameras and resets the selection to what CameraModel
                        // reports.
                        HandleExceptions(ReloadCameras);
                    });
                }
                return mReloadCamerasCommand;
            }
        }

        private ICommand mChangeStoragePathCommand;
        public ICommand ChangeStoragePathCommand
        {
            get
            {
                if (mChangeStoragePathCommand == null)
                {
                    mChangeStoragePathCommand = new RelayCommand(() =>
                    {
                        HandleExceptions(async () =>
                        {
                            // Folder picker that opens at the current storage path and accepts a
                            // single existing file-system folder.
                            var dialog = new CommonOpenFileDialog
                            {
                                Title = Resources.Settings_SelectFolderDialogTitle,
                                IsFolderPicker = true,
                                InitialDirectory = StoragePath,
                                AddToMostRecentlyUsedList = false,
                                AllowNonFileSystemItems = false,
                                EnsureFileExists = true,
                                EnsurePathExists = true,
                                EnsureReadOnly = false,
                                EnsureValidNames = true,
                                Multiselect = false,
                                ShowPlacesList = true
                            };

                            // Cancelling leaves the settings untouched.
                            if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
                            {
                                return;
                            }

                            var fileOperator = SimpleIoc.Default.GetInstance<IFileOperator>();
                            // Paths longer than the file operator's limit are refused with an
                            // error dialog that names the limit; nothing is saved then.
                            if (dialog.FileName.Length > fileOperator.MaxDataStoragePathLength)
                            {
                                var stateManager = SimpleIoc.Default.GetInstance<StateManager>();
                                var errorDialogViewModel = new DialogViewModel(Resources.Settings_Error_Data_Path_Too_Long_Title, string.Format(CultureInfo.InvariantCulture, Resources.Settings_Error_Data_Path_Too_Long, fileOperator.MaxDataStoragePathLength), Resources.Common_Ok, null, null);
                                await stateManager.ShowDialogAsync(errorDialogViewModel).ConfigureAwait(false);
                                return;
                            }

                            // The path is saved and reloaded before migration, so
                            // MigrateIfNeededAsync runs only once the new location is the stored
                            // one.
                            Properties.Settings.Default.StoragePath = dialog.FileName;
                            Properties.Settings.Default.Save();
                            ReloadStoragePath();

                            await FileStructureMigrator.MigrateIfNeededAsync().ConfigureAwait(false);
                        });
                    });
                }
                return mChangeStoragePathCommand;
            }
        }

        private ICommand mPressureActiveToggleCommand;
        public ICommand PressureActiveToggleCommand
        {
            get
            {
                if (mPressureActiveToggleCommand == null)
                {
                    mPressureActiveToggleCommand = new RelayCommand(() =>
                    {
                        // Goes through the property setter, so turning pressure off here can
                        // switch acceleration on.
                        IsPressureActivated = !IsPressureActivated;
                    });
                }
                return mPressureActiveToggleCommand;
            }
        }

        private ICommand mAccelerationActiveToggleCommand;
        public ICommand AccelerationActiveToggleCommand
        {
            get
            {
                if (mAccelerationActiveToggleCommand == null)
                {
                    mAccelerationActiveToggleCommand = new RelayCommand(() =>
                    {
                        // Switching acceleration off here is allowed even while pressure is off.
                        IsAccelerationActivated = !IsAccelerationActivated;
                    });
                }
                return mAccelerationActiveToggleCommand;
            }
        }

        private ICommand mGyroActiveToggleCommand;
        public ICommand GyroActiveToggleCommand
        {
            get
            {
                if (mGyroActiveToggleCommand == null)
                {
                    mGyroActiveToggleCommand = new RelayCommand(() =>
                    {
                        // The gyro, magnetometer, OSC and record-sound toggles follow one pattern:
                        // each flips its property, and a flip always differs, so the setter saves
                        // and notifies every time.
                        IsGyroActivated = !IsGyroActivated;
                    });
                }
                return mGyroActiveToggleCommand;
            }
        }

        private ICommand mMagnActiveToggleCommand;
        public ICommand MagnActiveToggleCommand
        {
            get
            {
                if (mMagnActiveToggleCommand == null)
                {
                    mMagnActiveToggleCommand = new RelayCommand(() =>
                    {
                        IsMagnActivated = !IsMagnActivated;
                    });
                }
                return mMagnActiveToggleCommand;
            }
        }

        private ICommand mOSCActiveToggleCommand;
        public ICommand OSCActiveToggleCommand
        {
            get
            {
                if (mOSCActiveToggleCommand == null)
                {
                    mOSCActiveToggleCommand = new RelayCommand(() =>
                    {
                        IsOSCActivated = !IsOSCActivated;
                    });
                }
                return mOSCActiveToggleCommand;
            }
        }

        private ICommand mRecordStartSoundActiveToggleCommand;
        public ICommand RecordStartSoundActiveToggleCommand
        {
            get
            {
                if (mRecordStartSoundActiveToggleCommand == null)
                {
                    mRecordStartSoundActiveToggleCommand = new RelayCommand(() =>
                    {
                        IsRecordStartSoundActivated = !IsRecordStartSoundActivated;
                    });
                }
                return mRecordStartSoundActiveToggleCommand;
            }
        }
    }
}
