/*
 * Holds test state for the UI and wraps the server requests that create, load, update and delete
 * tests. Each request method sends a command through RequestWrapper with the current session key,
 * turns a code other than NoError into false or null, and traces codes that have no case. Create
 * and delete also keep the test's files on disk in step with the database. The model tracks the
 * selected test, the left and right compare selections and the temporary record information, and
 * raises events when a compare selection is replaced or the temporary record information is reset.
 */
using Communicator.Response;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Utils;
using dorviVo.Base.BusinessObjects;
using dorviVo.Base.Data;
using dorviVo.Base.Data.Requests;
using dorviVo.Base.Data.Responses;
using dorviVo.Base.FileOperator;
using dorviVo.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Responses = dorviVo.Base.Data.Responses;

namespace dorviVo.App.Models
{
    public class RecordInformation : IRecordInformation
    {
        public TestBO TestBO { get; set; } = null;
        public DateTime? FirstFrameTime { get; set; } = null;
        public DateTime? LastFrameTime { get; set; } = null;
        public TimeSpan RecordingLength { get; set; } = TimeSpan.Zero;
        public int WrittenFrames { get; set; } = 0;
    }

    /// <summary>
    /// Defaults mean nothing has been entered yet: Rating -1, empty comment, and no patient or
    /// aides.
    /// </summary>
    public class RecordEntryMaskInformation
    {
        public PatientBO Patient { get; set; } = null;
        public int Rating { get; set; } = -1;
        public string Comment { get; set; } = string.Empty;
        public Aides? Aides { get; set; } = null;
    }

    /// <summary>
    /// Every section starts expanded except the internal mean/SD section.
    /// </summary>
    public class SideMenuStates
    {
        public bool IsMenuExpanded { get; set; } = true;
        public bool IsBasicDataExpanded { get; set; } = true;
        public bool IsQualityOfMovementExpanded { get; set; } = true;
        public bool IsStanceAndSwingPhasesExpanded { get; set; } = true;
        public bool IsGaitCyclePhasesExpanded { get; set; } = true;
        public bool IsBasicCyclogramExpanded { get; set; } = true;
        public bool IsPressureDistributionExpanded { get; set; } = true;
        public bool IsAdditionalInformationExpanded { get; set; } = true;
        public bool IsVisSettingsExpanded { get; set; } = true;
        public bool IsInternalMeanSDExpanded { get; set; } = false;
    }

    public class TestModel : BaseModel
    {
        public const double VIDEO_RECORD_FPS = 30d;

        private List<TestBO> mTests = null;
        private int mSelectedTestIndex;

        /// <summary>
        /// Replaced only through ResetTempRecordInformation, which raises
        /// OnTempRecordInformationChange.
        /// </summary>
        private RecordInformation mTempRecordInformation = new RecordInformation();
        public RecordEntryMaskInformation RecordEntryMaskInformation { get; private set; } = new RecordEntryMaskInformation();

        public SideMenuStates SideMenuStates { get; set; } = new SideMenuStates();

        public SideMenuStates ComparisonSideMenuStates { get; set; } = new SideMenuStates();

        /// <summary>
        /// Index into Tests, with -1 meaning no test is chosen for that side.
        /// </summary>
        public int SelectedCompareIndexLeft { get; set; } = -1;

        public int SelectedCompareIndexRight { get; set; } = -1;

        /// <summary>
        /// Raised with the previous index when a new checkbox replaces an existing selection on
        /// that side.
        /// </summary>
        public event Action<int> DeselectLeftCompare;
        public event Action<int> DeselectRightCompare;

        public event Action<RecordInformation> OnTempRecordInformationChange;

        public TestModel()
        {
        }

        #region Handling tests
        /// <summary>
        /// The session key is null when there is no authentication model or user. On NoError the
        /// temporary video and collected data are stored for the test before the returned id is
        /// checked, and true means the server assigned a positive id.
        /// </summary>
        public async Task<bool> CreateAsync(TestBO test)
        {
            // create test
            IResponse response = await RequestWrapper.RunCommandAsync(new CreateTestRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, test)).ConfigureAwait(false);
            if (response.State.Code != (int)Responses.CreateTestResponse.ResponseState.NoError)
            {
                switch ((Responses.CreateTestResponse.ResponseState)response.State.Code)
                {
                    // DatabaseError is an expected failure and is not traced; only unknown codes
                    // reach the trace.
                    case Responses.CreateTestResponse.ResponseState.DatabaseError:
                        break;
                    default:
                        System.Diagnostics.Trace.TraceError($@"Unhandled response code: {response.State.Code}");
                        break;
                }

                return false;
            }

            await CopyFilesAsync(test).ConfigureAwait(false);

            return (response as CreateTestResponse).Id > 0;
        }

        /// <summary>
        /// Data on disk is deleted only after the database delete succeeded, so a failed request
        /// leaves the files in place.
        /// </summary>
        public async Task<bool> DeleteAsync(TestBO test)
        {
            // Delete test
            IResponse response = await RequestWrapper.RunCommandAsync(new DeleteTestRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, test)).ConfigureAwait(false);
            if (response.State.Code != (int)Responses.DeleteTestResponse.ResponseState.NoError)
            {
                switch ((Responses.DeleteTestResponse.ResponseState)response.State.Code)
                {
                    case Responses.DeleteTestResponse.ResponseState.DatabaseError:
                        break;
                    default:
                        System.Diagnostics.Trace.TraceError($@"Unhandled response code: {response.State.Code}");
                        break;
                }

                return false;
            }

            // Delete test data from disk
            await SimpleIoc.Default.GetInstance<IFileOperator>().DeleteAsync(test).ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// A failed load leaves Tests unchanged. Otherwise Tests is replaced with the loaded tests
        /// that the file operator keeps after checking them against the patients.
        /// </summary>
        public async Task ReloadAllTestsAsync()
        {
            var loadedTests = await LoadReallyAllStoredTestsAsync().ConfigureAwait(false);
            if (loadedTests == null) return;

            var patients = await SimpleIoc.Default.GetInstance<PatientModel>().GetAsync().ConfigureAwait(false);
            Tests = SimpleIoc.Default.GetInstance<IFileOperator>().FilterTestsWithExistingData(loadedTests, patients).ToList();
        }

        /// <summary>
        /// Passes null as the filter argument of GetTestsRequest and returns the server's list
        /// unfiltered, or null on any error code.
        /// </summary>
        public async Task<IList<TestBO>> LoadReallyAllStoredTestsAsync()
        {
            // load test
            IResponse response = await RequestWrapper.RunCommandAsync(new GetTestsRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, null)).ConfigureAwait(false);
            if (response.State.Code != (int)Base.Data.Responses.GetTestsResponse.ResponseState.NoError)
            {
                switch ((Responses.GetTestsResponse.ResponseState)response.State.Code)
                {
                    case Responses.GetTestsResponse.ResponseState.DatabaseError:
                        break;
                    default:
                        System.Diagnostics.Trace.TraceError($@"Unhandled response code: {response.State.Code}");
                        break;
                }

                return null;
            }
            return (response as Base.Data.Responses.GetTestsResponse).Tests;
        }

        /// <summary>
        /// Returns the test as sent back by the server, or null on an error code.
        /// </summary>
        public async Task<TestBO> LoadDetailsAsync(TestBO test)
        {
            // load details of test
            IResponse response = await RequestWrapper.RunCommandAsync(new LoadTestDetailsRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, test)).ConfigureAwait(false);
            if (response.State.Code != (int)Base.Data.Responses.LoadTestDetailsResponse.ResponseState.NoError)
            {
                switch ((Responses.LoadTestDetailsResponse.ResponseState)response.State.Code)
                {
                    case Responses.LoadTestDetailsResponse.ResponseState.DatabaseError:
                        break;
                    default:
                        System.Diagnostics.Trace.TraceError($@"Unhandled response code: {response.State.Code}");
                        break;
                }

                return null;
            }

            return (response as LoadTestDetailsResponse).Test;
        }

        /// <summary>
        /// TestNotFound and DatabaseError fail silently, and any other error code is traced; every
        /// failure returns false.
        /// </summary>
        public async Task<bool> UpdateAsync(TestBO test)
        {
            // update test
            IResponse response = await RequestWrapper.RunCommandAsync(new UpdateTestRequest(SimpleIoc.Default.GetInstance<AuthenticationModel>()?.User?.SessionKey, test)).ConfigureAwait(false);
            if (response.State.Code != (int)Base.Data.Responses.UpdateTestResponse.ResponseState.NoError)
            {
                switch ((Responses.UpdateTestResponse.ResponseState)response.State.Code)
                {
                    case Responses.UpdateTestResponse.ResponseState.TestNotFound:
                        break;
                    case Responses.UpdateTestResponse.ResponseState.DatabaseError:
                        break;
                    default:
                        System.Diagnostics.Trace.TraceError($@"Unhandled response code: {response.State.Code}");
                        break;
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// -1 marks a side as unselected, which makes IsCompare false.
        /// </summary>
        public void ResetCompareSelection()
        {
            SelectedCompareIndexLeft = -1;
            SelectedCompareIndexRight = -1;
        }

        public void ResetTempRecordInformation()
        {
            TempRecordInformation = new RecordInformation();
        }

        public void ResetRecordEntryMaskInformation()
        {
            RecordEntryMaskInformation = new RecordEntryMaskInformation();
        }

        private async Task CopyFilesAsync(TestBO test)
        {
            var fileOperator = SimpleIoc.Default.GetInstance<IFileOperator>();
            await fileOperator.StoreTempVideoAsync(test).ConfigureAwait(false);
            await fileOperator.StoreTempCollectedDataAsync(test).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles selection changed events of compare checkboxes in the history menu.
        /// </summary>
        /// <param name="number">Number of checkbox.</param>
        /// <param name="type">Left or right selection.</param>
        /// <param name="isSelected">Is checkbox selected.</param>
        public async Task CompareSelectionChangedAsync(int number, CompareSelectionType type, bool isSelected)
        {
            if (isSelected == true)
            {
                if (type == CompareSelectionType.Left)
                {
                    // The old checkbox is told to deselect before the index is overwritten, so at
                    // most one test stays selected per side.
                    if (SelectedCompareIndexLeft >= 0)
                    {
                        DeselectLeftCompare?.Invoke(SelectedCompareIndexLeft);
                    }
                    SelectedCompareIndexLeft = Tests.Count - number;
                }
                else if (type == CompareSelectionType.Right)
                {
                    if (SelectedCompareIndexRight >= 0)
                    {
                        DeselectRightCompare?.Invoke(SelectedCompareIndexRight);
                    }
                    SelectedCompareIndexRight = Tests.Count - number;
                }

                if (IsCompare)
                {
                    var sm = SimpleIoc.Default.GetInstance<Utils.StateManager.StateManager>();
                    ViewModels.TestControlViewModel vm = null;
                    using (await sm.EnterBusyModeAsync().ConfigureAwait(false))
                    {
                        // The view model is built on the UI thread through the dispatcher; vm is
                        // assigned inside the lambda and read after the busy scope closes.
                        await Application.Current.Dispatcher.InvokeAsync(() => vm = new ViewModels.TestControlViewModel());
                    }
                    await sm.NavigateAsync(vm).ConfigureAwait(true);
                }
            }
            else
            {
                if (type == CompareSelectionType.Left)
                {
                    SelectedCompareIndexLeft = -1;
                }
                else if (type == CompareSelectionType.Right)
                {
                    SelectedCompareIndexRight = -1;
                }
            }
        }

        public bool IsCompare => (SelectedCompareIndexLeft >= 0) && (SelectedCompareIndexRight >= 0);

        /// <summary>
        /// Reference comparison only, and no change notification is raised.
        /// </summary>
        public List<TestBO> Tests
        {
            get => mTests;

            set
            {
                if (mTests == value) return;

                mTests = value;
            }
        }

        public int SelectedTestIndex
        {
            get => mSelectedTestIndex;

            // Any non-negative index clears both compare selections; a negative value such as -1
            // is stored without touching them.
            set
            {
                if (value >= 0)
                    ResetCompareSelection();

                mSelectedTestIndex = value;
            }
        }

        public bool ReturnToRecord { get; set; } = false;

        public bool Wmp10NotAvailableShown { get; set; } = false;

        public RecordInformation TempRecordInformation
        {
            get => mTempRecordInformation;

            // A new instance always differs by reference, so each reset raises the event with the
            // fresh object.
            private set
            {
                if (mTempRecordInformation == value) return;

                mTempRecordInformation = value;
                OnTempRecordInformationChange?.Invoke(TempRecordInformation);
            }
        }


        #endregion

        /// <summary>
        /// No setup is needed; state lives in field initializers.
        /// </summary>
        public override void Initialize()
        {
        }

        public override Task ShutDownAsync()
        {
            return Task.FromResult((object)null);
        }
    }
}
