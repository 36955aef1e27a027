using System.IO;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.ViewModels;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.Base.FileOperator;
using dorviVo.Base.SoleConnector;

namespace dorviVo.App.Utils
{
    /// <summary>
    /// Record, sync and save jobs shared by the views, and the record settings.
    /// </summary>
    public static class RecordHelper
    {
        /// <summary>
        /// Returns a new configuration of the sensors to record, from the settings.
        /// </summary>
        public static IRecordConfiguration GetRecordConfiguration()
        {
            return new RecordConfiguration(
                Settings.Default.IsPressureActivated,
                Settings.Default.IsAccelerationActivated,
                Settings.Default.IsGyroActivated,
                Settings.Default.IsMagnActivated,
                Settings.Default.PressureSamplePeriod,
                Settings.Default.AccelerationSamplePeriod,
                Settings.Default.GyroSamplePeriod,
                Settings.Default.MagnSamplePeriod);
        }

        /// <summary>
        /// Returns a new configuration for the live data, from the settings; the caller sets its delegates.
        /// </summary>
        public static IRecordConfiguration GetLiveHeatmapConfiguration()
        {
            return GetRecordConfiguration();
        }

        public static bool IsOSCActive()
        {
            return Settings.Default.UseOSC;
        }

        public static string GetOSCIPAddress()
        {
            return Settings.Default.OSCIPAddress;
        }

        public static int GetOSCPort()
        {
            return Settings.Default.OSCPort;
        }

        /// <summary>
        /// Stores the recorded test with the data of the entry mask; its files move from the temp folder
        /// into the test's folder.
        /// </summary>
        /// <returns>true if the test was stored</returns>
        public static async Task<bool> SaveTestAsync()
        {
            TestModel testModel = SimpleIoc.Default.GetInstance<TestModel>();
            IFileOperator fileOperator = SimpleIoc.Default.GetInstance<IFileOperator>();
            TestBO test = testModel.TempRecordInformation.TestBO;
            if (test == null)
            {
                return false;
            }

            RecordEntryMaskInformation entryMask = testModel.RecordEntryMaskInformation;
            test.Patient = entryMask.Patient;
            test.Rating = entryMask.Rating;
            test.Comment = entryMask.Comment;
            test.Aides = entryMask.Aides ?? test.Aides;

            IRecordConfiguration config = GetRecordConfiguration();
            test.PressureDataFilename = config.IsPressureActivated ? fileOperator.GetPressureDataFilename() : null;
            test.AccelerationDataFilename = config.IsAccelerationActivated ? fileOperator.GetAccelerationDataFilename() : null;
            test.GyroDataFilename = config.IsGyroActivated ? fileOperator.GetGyroDataFilename() : null;
            test.MagnDataFilename = config.IsMagnActivated ? fileOperator.GetMagnDataFilename() : null;
            test.VideoFilename = File.Exists(fileOperator.GetTempVideoPath()) ? fileOperator.GetVideoFilename() : null;
            RecordInformation video = testModel.TempRecordInformation;
            if (test.VideoFilename != null && video.FirstFrameTime != null)
            {
                // The soles' clock is UTC; the video runs at VIDEO_RECORD_FPS, whatever the camera gave.
                test.VideoStartTime = video.FirstFrameTime.Value.ToUniversalTime();
                double recordedSeconds = (video.LastFrameTime - video.FirstFrameTime.Value)?.TotalSeconds ?? 0;
                if (video.WrittenFrames > 0 && recordedSeconds > 0)
                {
                    test.VideoPlaybackRatio = video.WrittenFrames / TestModel.VIDEO_RECORD_FPS / recordedSeconds;
                }
            }

            if (!await testModel.CreateAsync(test).ConfigureAwait(false))
            {
                return false;
            }

            SimpleIoc.Default.GetInstance<StateManager.StateManager>().IsSavePossible = false;
            return true;
        }

        /// <summary>
        /// Asks whether an unsaved test is saved or discarded before leaving for another view than the
        /// record view, which offers the test itself.
        /// </summary>
        /// <returns>true if the navigation may go on</returns>
        public static async Task<bool> HandleUnsavedTestAsync(StateManager.INavigationState destination)
        {
            StateManager.StateManager stateManager = SimpleIoc.Default.GetInstance<StateManager.StateManager>();
            if (!stateManager.IsSavePossible || destination is RecordViewModel)
            {
                return true;
            }

            DialogViewModel dlg = new DialogViewModel(Resources.Record_Dialog_Unsaved_Title,
                                                      Resources.Record_Dialog_Unsaved_Text,
                                                      Resources.Common_Save, Resources.Common_Discard,
                                                      Resources.Common_Cancel);
            switch (await stateManager.ShowDialogAsync(dlg).ConfigureAwait(false))
            {
                case StateManager.DialogResult.Positive:
                    if (!await SaveTestAsync().ConfigureAwait(false))
                    {
                        return false;
                    }
                    SimpleIoc.Default.GetInstance<TestModel>().ResetTempRecordInformation();
                    return true;

                case StateManager.DialogResult.Negative:
                    stateManager.IsSavePossible = false;
                    SimpleIoc.Default.GetInstance<TestModel>().ResetTempRecordInformation();
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Cancels a running or queued sync and waits until the sync thread has let it go.
        /// </summary>
        public static Task CancelSyncAsync()
        {
            return SimpleIoc.Default.GetInstance<SyncModel>().CancelSyncAsync();
        }
    }
}
