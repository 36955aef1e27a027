/*
 * Brings up the WPF application in a fixed order: it hooks unhandled exceptions, registers the
 * edition service, migrates and fills user settings, applies the configured culture, fills the
 * SimpleIoc container, and then initializes the models. The settings and language steps run before
 * the models exist, so the models start with the right storage path and culture. A static
 * thread-pool timer, started once the models are up, logs the queue lengths of the models and the
 * BLE connection layers. ShudownModelsAsync reverses this: it stops the timer, shuts the models
 * down in reverse start order, and then disposes the shared resources.
 */
using GalaSoft.MvvmLight.Ioc;
using Communicator.Action;
using System.Threading.Tasks;
using dorviVo.App.ViewModels;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.Models;
using dorviVo.SoleConnector;
using dorviVo.SoleConnector.Controller;
using dorviVo.Base;
using dorviVo.Base.Utils;
using dorviVo.App.Utils.Logging;
using dorviVo.App.Utils.FileOperators;
using dorviVo.Base.SoleConnector;
using dorviVo.Base.FileOperator;
using dorviVo.Database;
using dorviVo.Base.Data;
using System.IO;
using dorviVo.Ble;
using System;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace dorviVo.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Timer period in milliseconds: 1000_000 ms is 1000 s, so one log line about every 16.7
        /// minutes after the first, which fires at once.
        /// </summary>
        private const int QUEUE_STATISTICS_PERIOD_MS = 1000_000;
        /// <summary>
        /// Static so the timer stays referenced while it runs; null means no collection is running,
        /// which StopCollectingQueueStatistics relies on.
        /// </summary>
        private static System.Threading.Timer mQueueStatisticsTimer;
        private App()
        {
            // Hooked before anything else, so failures in the later start-up steps also reach the
            // handler.
            AppDomain.CurrentDomain.UnhandledException += Utils.ExceptionHandler.HandleUnhandledException;

            // Registered ahead of the rest of the container because InitSettings resolves
            // IAppVariant to choose the storage folder and visual defaults.
            SimpleIoc.Default.Register<IAppVariant, Utils.AppVariant>();

            InitSettings();
            SoleConnector.SoleConnector.PortName = dorviVo.App.Properties.Settings.Default.ComPort;
            SetAppLanguage(getAppLanguageFromConfig());
            FillIocContainer();
            InitModels();
        }

        /// <summary>
        /// Only registers types; SimpleIoc builds an instance on its first GetInstance call and
        /// returns that same instance afterwards, so every consumer shares one model or controller.
        /// </summary>
        private void FillIocContainer()
        {
            SimpleIoc.Default.Register<ILogger, Logger>();
            SimpleIoc.Default.Register<ISoleController, BLEController>();
            SimpleIoc.Default.Register<IConnectionController, ConnectionController>();
            SimpleIoc.Default.Register<Base.SoleConnector.ISoleConnector, SoleConnector.SoleConnector>();
            SimpleIoc.Default.Register<IRequestFunctions, DatabaseRequestFunctions>();
            SimpleIoc.Default.Register<IFileOperator, FileOperator>();
            // A factory is needed here because StateManager is constructed with a LoginViewModel
            // as its starting state.
            SimpleIoc.Default.Register<StateManager>(() => new StateManager(new LoginViewModel()));
            SimpleIoc.Default.Register<IAcceleratorDataController, AcceleratorDataController>();
            SimpleIoc.Default.Register<IGyroDataController, GyroDataController>();
            SimpleIoc.Default.Register<IMagnDataController, MagnDataController>();
            SimpleIoc.Default.Register<IPressureDataController, PressureDataController>();
            SimpleIoc.Default.Register<IGarrovanInterfaceController, GarrovanInterfaceController>();
            SimpleIoc.Default.Register<IWindowsBleScanController, WindowsBleScanController>();
            SimpleIoc.Default.Register<IWindowsBleConnectionController, WindowsBleConnectionController>();
            SimpleIoc.Default.Register<dorviVo.Base.Utils.ExceptionObservable>();
            SimpleIoc.Default.Register<dorviVo.App.Models.AuthenticationModel>();
            SimpleIoc.Default.Register<dorviVo.App.Models.PatientModel>();
            SimpleIoc.Default.Register<dorviVo.App.Models.TestModel>();
            SimpleIoc.Default.Register<dorviVo.App.Models.SoleModel>();
            SimpleIoc.Default.Register<dorviVo.App.Models.CameraModel>();
            SimpleIoc.Default.Register<dorviVo.App.Models.UserModel>();
            SimpleIoc.Default.Register<dorviVo.App.Models.SyncModel>();
            SimpleIoc.Default.Register<dorviVo.App.Models.LicenseModel>();
        }

        /// <summary>
        /// Starts the models in a fixed order; ShudownModelsAsync shuts them down in the exact
        /// reverse of this order.
        /// </summary>
        private void InitModels()
        {
            SimpleIoc.Default.GetInstance<AuthenticationModel>().Initialize();
            SimpleIoc.Default.GetInstance<PatientModel>().Initialize();
            SimpleIoc.Default.GetInstance<TestModel>().Initialize();
            SimpleIoc.Default.GetInstance<SoleModel>().Initialize();
            SimpleIoc.Default.GetInstance<CameraModel>().Initialize();
            SimpleIoc.Default.GetInstance<UserModel>().Initialize();
            SimpleIoc.Default.GetInstance<SyncModel>().Initialize();
            SimpleIoc.Default.GetInstance<dorviVo.App.Models.LicenseModel>().Initialize();
            // The result is discarded; resolving it here makes SimpleIoc create the
            // DatabaseRequestFunctions instance now rather than on first use.
            SimpleIoc.Default.GetInstance<IRequestFunctions>();
            StartCollectingQueueStatistics();
        }

        /// <summary>
        /// Runs the continuations after each await with ConfigureAwait(false), so the later
        /// shutdowns and disposals may run off the UI thread.
        /// </summary>
        public static async Task ShudownModelsAsync()
        {
            // Runs first and waits for any running callback, because that callback resolves the
            // models, connectors and logger that are torn down below.
            StopCollectingQueueStatistics();
            await SimpleIoc.Default.GetInstance<LicenseModel>().ShutDownAsync().ConfigureAwait(false);
            await SimpleIoc.Default.GetInstance<SyncModel>().ShutDownAsync().ConfigureAwait(false);
            await SimpleIoc.Default.GetInstance<UserModel>().ShutDownAsync().ConfigureAwait(false);
            await SimpleIoc.Default.GetInstance<CameraModel>().ShutDownAsync().ConfigureAwait(false);
            await SimpleIoc.Default.GetInstance<SoleModel>().ShutDownAsync().ConfigureAwait(false);
            await SimpleIoc.Default.GetInstance<TestModel>().ShutDownAsync().ConfigureAwait(false);
            await SimpleIoc.Default.GetInstance<PatientModel>().ShutDownAsync().ConfigureAwait(false);
            await SimpleIoc.Default.GetInstance<AuthenticationModel>().ShutDownAsync().ConfigureAwait(false);
            (ActionManager.Instance.GetAction("default") as IDisposable).Dispose();
            ((IDisposable)SimpleIoc.Default.GetInstance<ISoleController>()).Dispose();
            ((IDisposable)SimpleIoc.Default.GetInstance<ILogger>()).Dispose();
        }

        /// <summary>
        /// Runs before the container is filled, so it may use only IAppVariant and the settings and
        /// resources.
        /// </summary>
        private void InitSettings()
        {
            // Upgrade copies user settings from an earlier installed version; clearing the flag
            // and saving ensures this happens once.
            if (dorviVo.App.Properties.Settings.Default.IsUpgradeRequired)
            {
                dorviVo.App.Properties.Settings.Default.Upgrade();
                dorviVo.App.Properties.Settings.Default.IsUpgradeRequired = false;
                dorviVo.App.Properties.Settings.Default.Save();
            }

            // Only an empty or whitespace path is replaced, so a path the user chose is kept.
            if (string.IsNullOrWhiteSpace(dorviVo.App.Properties.Settings.Default.StoragePath))
            {
                string subFolder = dorviVo.App.Properties.Resources.DefaultStorageSubPath;
                // Example: the Medical edition yields
                // Personal\<DefaultStorageSubPath>\<DefaultStorageSubPathMedical>, while an
                // edition not listed keeps the bare DefaultStorageSubPath.
                switch(SimpleIoc.Default.GetInstance<IAppVariant>().GetAppVariant())
                {
                    case AppVariantType.Therapy:
                        subFolder = Path.Combine(subFolder, dorviVo.App.Properties.Resources.DefaultStorageSubPathTherapy);
                        break;

                    case AppVariantType.Medical:
                        subFolder = Path.Combine(subFolder, dorviVo.App.Properties.Resources.DefaultStorageSubPathMedical);
                        break;

                    case AppVariantType.Research:
                        subFolder = Path.Combine(subFolder, dorviVo.App.Properties.Resources.DefaultStorageSubPathResearch);
                        break;

                    case AppVariantType.Trainer:
                        subFolder = Path.Combine(subFolder, dorviVo.App.Properties.Resources.DefaultStorageSubPathTrainer);
                        break;

                    case AppVariantType.Physio:
                        subFolder = Path.Combine(subFolder, dorviVo.App.Properties.Resources.DefaultStorageSubPathPhysio);
                        break;
                }
                
                dorviVo.App.Properties.Settings.Default.StoragePath = Path.Combine(
                    System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), subFolder);
                dorviVo.App.Properties.Settings.Default.Save();
            }

            // One-time settings migration keyed by VisSettingVersion: once it is set to 1, later
            // starts skip this block.
            if (dorviVo.App.Properties.Settings.Default.VisSettingVersion < 1)
            {
                // Gated by IsNotAppVariantAny(Therapy, Trainer); when it returns true, the three
                // COP overlay flags are switched off.
                if (SimpleIoc.Default.GetInstance<IAppVariant>().IsNotAppVariantAny(
                        AppVariantType.Therapy,
                        AppVariantType.Trainer))
                {
                    dorviVo.App.Properties.Settings.Default.IsLeftCOPVisible = false;
                    dorviVo.App.Properties.Settings.Default.IsRightCOPVisible = false;
                    dorviVo.App.Properties.Settings.Default.IsCenterCOPVisible = false;
                    dorviVo.App.Properties.Settings.Default.Save();
                }
                dorviVo.App.Properties.Settings.Default.VisSettingVersion = 1;
                dorviVo.App.Properties.Settings.Default.Save();
            }
        }

        public static AppLanguage getAppLanguageFromConfig()
        {
            AppLanguage appLanguage;
            // The enum parse is case-sensitive, so a stored "german" does not parse.
            bool success = Enum.TryParse(dorviVo.App.Properties.Settings.Default.Language, out appLanguage);
            if (false == success)
            {
                // A missing or unparsable setting falls back to English instead of failing
                // start-up.
                return AppLanguage.English;
            }

            return appLanguage;
        }

        public static void SetAppLanguage(AppLanguage appLanguage)
        {
            CultureInfo culture;
            // English maps to the invariant culture, so number and date formats stay
            // culture-neutral; German uses de-DE.
            switch (appLanguage)
            {
                case AppLanguage.English:
                    culture = CultureInfo.InvariantCulture;
                    break;
                case AppLanguage.German:
                    culture = new CultureInfo("de-DE");
                    break;
                default:
                    // Reached for any AppLanguage value without a case above.
                    throw new ArgumentException("invalid enum value for language selection");
            }
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // The default-culture properties also cover threads that start later and thread-pool
            // work, such as the timer and model threads, not only the current thread.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        private static void StartCollectingQueueStatistics()
        {
            // A dueTime of 0 makes the first callback run on a thread-pool thread right away.
            mQueueStatisticsTimer =
                new Timer(
                    p => CollectQueueStatistics(),
                    null,
                    dueTime: 0,
                    period: QUEUE_STATISTICS_PERIOD_MS);
        }

        private static void StopCollectingQueueStatistics()
        {
            if (mQueueStatisticsTimer == null)
            {
                return;
            }
            // Timer.Dispose with a wait handle signals the handle once all queued callbacks have
            // finished; WaitOne blocks until then.
            var handle = new ManualResetEvent(false);
            mQueueStatisticsTimer.Dispose(handle);
            // Cleared before waiting, so a second call returns at the null check instead of
            // disposing again.
            mQueueStatisticsTimer = null;
            handle.WaitOne();
            handle.Dispose();
        }

        /// <summary>
        /// Each source that reports nothing adds an empty sequence, so the log line lists only the
        /// sources that returned pairs.
        /// </summary>
        private static void CollectQueueStatistics()
        {
            List<KeyValuePair<string, int?>> queueLengths = new List<KeyValuePair<string, int?>>();
            // The three models use a direct cast, so each must implement IQueueStatusProvider; the
            // ?. guards only a null instance, and ?? turns a null result into an empty list.
            queueLengths.AddRange(
                ((IQueueStatusProvider)SimpleIoc.Default.GetInstance<Models.SyncModel>())
                         ?.GetQueueLengths()
                    ?? Enumerable.Empty<KeyValuePair<string, int?>>());
            queueLengths.AddRange(
                ((IQueueStatusProvider)SimpleIoc.Default.GetInstance<Models.CameraModel>())
                         ?.GetQueueLengths() 
                    ?? Enumerable.Empty<KeyValuePair<string, int?>>());
            queueLengths.AddRange(
                ((IQueueStatusProvider)SimpleIoc.Default.GetInstance<Models.SoleModel>())
                         ?.GetQueueLengths() 
                    ?? Enumerable.Empty<KeyValuePair<string, int?>>());
            // The connector and controller use as, so a registered type that does not implement
            // IQueueStatusProvider adds nothing.
            queueLengths.AddRange(
                (SimpleIoc.Default.GetInstance<Base.SoleConnector.ISoleConnector>() 
                         as IQueueStatusProvider)?.GetQueueLengths()
                    ?? Enumerable.Empty<KeyValuePair<string, int?>>());
            queueLengths.AddRange(
                (SimpleIoc.Default.GetInstance<SoleConnector.Controller.ISoleController>()
                         as IQueueStatusProvider)?.GetQueueLengths()
                    ?? Enumerable.Empty<KeyValuePair<string, int?>>());

            // Example: the pairs ("A", 3) and ("B", null) become "A:3 B:", because a null length
            // prints as empty text after the colon.
            var queueLengthsStrings = queueLengths.Select(s => $"{s.Key}:{s.Value}");
            var joinedQueueLengthsString = string.Join(" ", queueLengthsStrings);

            // Tagged DEBUG_QUEUE, so these lines can be told apart from other log output.
            SimpleIoc.Default.GetInstance<Base.ILogger>()
                ?.Log(joinedQueueLengthsString, LogTag.DEBUG_QUEUE);
        }
    }
}
