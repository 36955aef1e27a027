/*
 * Represents one recorded test as a row. It copies display fields from a TestBO and its patient,
 * and offers commands to open the test, reassign or delete its patient, discard the test and mark
 * it for left or right comparison. Rows are matched to TestModel.Tests by Number counted from the
 * end of the list, so Number 1 maps to the last entry. Commands fetch models, the file operator
 * and the StateManager from SimpleIoc when run, and wrap their bodies in HandleExceptions so
 * failures become error dialogs. TestChanged is raised after a patient change, a patient deletion
 * or a discard.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils;
using dorviVo.App.Utils.StateManager;
using dorviVo.App.ViewModels.Dialogs;
using dorviVo.App.Views;
using dorviVo.Base;
using dorviVo.Base.FileOperator;

namespace dorviVo.App.ViewModels
{
    public class TestViewModel : SubContentViewModel
    {
        /// <summary>
        /// The wrapped test. It may be null, in which case the constructor leaves every display
        /// field at its default.
        /// </summary>
        public TestBO TestBO { get; private set; }

        private int mNumber;

        private DateTime mDate;
        private string mPatient;
        private string mId;
        private DateTime mBirthday;
        private string mComment;

        private bool mIsLeftCompareChecked;
        private bool mIsRightCompareChecked;

        private ICommand mSelectTestItemCommand;
        private ICommand mEditTestItemCommand;

        private ICommand mChangeLeftCompareSelectionCommand;
        private ICommand mChangeRightCompareSelectionCommand;

        private ICommand mDiscardTestCommand;

        /// <summary>
        /// Only Number is kept when test is null. Line breaks in the comment are replaced so it
        /// shows on one line; for example "a\r\nb" becomes "a • b".
        /// </summary>
        public TestViewModel(int number, TestBO test)
        {
            TestBO = test;
            mNumber = number;
            if (test == null) return;
            mDate = test.Date;
            mComment = test.Comment?.Replace("\r\n", " • ");
            UpdatePatientString();
        }

        public void UpdatePatient(PatientBO newPatient)
        {
            // TestBO must be set here. If newPatient is null, the display fields keep their
            // previous values, because UpdatePatientString writes only when a patient is present.
            TestBO.Patient = newPatient;
            UpdatePatientString();
        }

        private void UpdatePatientString()
        {
            if (TestBO.Patient != null)
            {
                // Name is first and last name joined by a space. Id holds the patient's SSN, which
                // EditTestItemCommand later matches against the patient list.
                Patient = TestBO.Patient.FirstName + " " + TestBO.Patient.LastName;
                Id = TestBO.Patient.SSN;
                Birthday = TestBO.Patient.Birthday;
            }
        }

        /// <summary>
        /// Raised after patient reassignment, patient deletion or discard. The arguments carry no
        /// data.
        /// </summary>
        public event EventHandler<TestChangedEventArgs> TestChanged;

        public int Number
        {
            get { return mNumber; }
            set
            {
                if (mNumber == value) return;
                mNumber = value;
                RaisePropertyChanged(nameof(Number));
            }
        }

        public DateTime Date
        {
            get { return mDate; }
            set
            {
                if (mDate == value) return;
                mDate = value;
                RaisePropertyChanged(nameof(Date));
            }
        }

        public string Patient
        {
            get { return mPatient; }
            set
            {
                if (mPatient == value) return;
                mPatient = value;
                RaisePropertyChanged(nameof(Patient));
                // IsPatientAvailable derives from mPatient, so its change is announced with every
                // new name.
                RaisePropertyChanged(nameof(IsPatientAvailable));
            }
        }

        public string Id
        {
            get { return mId; }
            set
            {
                if (mId == value) return;
                mId = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        public DateTime Birthday
        {
            get { return mBirthday; }
            set
            {
                if (mBirthday == value) return;
                mBirthday = value;
                RaisePropertyChanged(nameof(Birthday));
            }
        }

        public string Comment
        {
            get { return mComment; }
            set
            {
                if (mComment == value) return;
                mComment = value;
                RaisePropertyChanged(nameof(Comment));
            }
        }

        /// <summary>
        /// Collapsed until a patient name has been set, Visible afterwards. It is never reset to
        /// Collapsed by the shown code.
        /// </summary>
        public Visibility IsPatientAvailable
        {
            get
            {
                if (mPatient == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        public bool IsLeftCompareChecked
        {
            get { return mIsLeftCompareChecked; }
            set
            {
                if (value == mIsLeftCompareChecked) return;
                mIsLeftCompareChecked = value;
                RaisePropertyChanged(nameof(IsLeftCompareChecked));
            }
        }

        public bool IsRightCompareChecked
        {
            get { return mIsRightCompareChecked; }
            set
            {
                if (value == mIsRightCompareChecked) return;
                mIsRightCompareChecked = value;
                RaisePropertyChanged(nameof(IsRightCompareChecked));
            }
        }

        public ICommand SelectTestItemCommand
        {
            get
            {
                if (mSelectTestItemCommand != null) return mSelectTestItemCommand;
                mSelectTestItemCommand = new RelayCommand(() =>
                {
                    HandleExceptions(async () =>
                    {
                        var model = SimpleIoc.Default.GetInstance<TestModel>();
                        var sm = SimpleIoc.Default.GetInstance<StateManager>();
                        var io = SimpleIoc.Default.GetInstance<IFileOperator>();
                        // Row number to list index: Count - Number. Example: with 5 tests and
                        // Number 2, the index is 3. The index is stored on the model before the
                        // test view is built.
                        model.SelectedTestIndex = model.Tests.Count - Number;
                        var selectedTest = model.Tests[model.SelectedTestIndex];
                        // Check if data exists
                        if (!io.CheckIfPressureDataExists(selectedTest))
                        {
                            // With no pressure data, an info dialog is shown and the view stays
                            // where it is.
                            var dlg = new DialogViewModel(Resources.TestDetail_MissingTitle, Resources.TestDetail_MissingData, Resources.Common_Ok);
                            await sm.ShowDialogAsync(dlg).ConfigureAwait(false);
                        }
                        else
                        {
                            // Enter test view
                            TestControlViewModel testControl;
                            // TestControlViewModel is constructed while busy mode is on.
                            // Navigation happens after the using block has ended busy mode.
                            using (await sm.EnterBusyModeAsync().ConfigureAwait(true))
                            {
                                testControl = new TestControlViewModel();
                            }
                            await sm.NavigateAsync(testControl).ConfigureAwait(true);
                        }
                    });
                });
                return mSelectTestItemCommand;
            }
        }

        public ICommand EditTestItemCommand
        {
            get
            {
                if (mEditTestItemCommand != null) return mEditTestItemCommand;
                mEditTestItemCommand = new RelayCommand(() =>
                {
                    HandleExceptions(async () =>
                    {
                        // All patients are loaded first. The one whose SSN equals the displayed Id
                        // is preselected in the dialog, or null when none matches.
                        var patients = await SimpleIoc.Default.GetInstance<PatientModel>().GetAsync().ConfigureAwait(false);
                        var sm = SimpleIoc.Default.GetInstance<StateManager>();
                        var tm = SimpleIoc.Default.GetInstance<TestModel>();
                        var fo = SimpleIoc.Default.GetInstance<IFileOperator>();

                        var selectedPatient = patients.FirstOrDefault(p => p.SSN == Id);
                        var dlg = new PatientDialogViewModel(selectedPatient, patients);
                        var result = await sm.ShowDialogAsync(dlg).ConfigureAwait(false);
                        // Cancel stops. Negative deletes the patient chosen in the dialog and
                        // raises TestChanged. Positive reassigns the test if needed and raises
                        // TestChanged.
                        if (result == DialogResult.Cancel)
                        {
                            return;
                        }
                        if (result == DialogResult.Negative)
                        {
                            await PatientDeleteHelper.HandleDeletePatientAsync(dlg.SelectedPatient).ConfigureAwait(false);
                            TestChanged?.Invoke(this, new TestChangedEventArgs());
                        }
                        if (result == DialogResult.Positive)
                        {
                            // The null-safe comparison counts a change from no patient to some
                            // patient, or the reverse, as a reassignment. Only then are the test's
                            // files relocated.
                            if (selectedPatient?.Id != dlg.Patient?.Id)
                            {
                                // The previous patient is kept so a failed relocation restores it.
                                // The full exception is logged and a localized message is thrown
                                // for HandleExceptions to show.
                                var previousPatient = TestBO.Patient;
                                TestBO.Patient = dlg.Patient;
                                try
                                {
                                    await fo.RelocateTestAsync(TestBO, previousPatient).ConfigureAwait(false);
                                }
                                catch (Exception e)
                                {
                                    TestBO.Patient = previousPatient;
                                    SimpleIoc.Default.GetInstance<ILogger>()?.Log(e.ToString(), LogTag.PATIENT, LogLevel.Error);
                                    throw new Exception(Resources.Error_Test_IO_Error_While_Reassign);
                                }
                                
                                // The model is updated only after the files were relocated
                                // successfully.
                                await tm.UpdateAsync(TestBO); 
                            }
                            TestChanged?.Invoke(this, new TestChangedEventArgs());
                        }
                    });
                });
                return mEditTestItemCommand;
            }
        }

        public ICommand ChangeLeftCompareSelectionCommand
        {
            get
            {
                if (mChangeLeftCompareSelectionCommand != null) return mChangeLeftCompareSelectionCommand;
                // The command parameter is the checkbox state, passed as a bool.
                mChangeLeftCompareSelectionCommand = new RelayCommand<bool>(isChecked =>
                {
                    HandleExceptions(async () =>
                    {
                        await CompareSelectionChangedAsync(CompareSelectionType.Left, isChecked);
                    });
                });
                return mChangeLeftCompareSelectionCommand;
            }
        }

        public ICommand ChangeRightCompareSelectionCommand
        {
            get
            {
                if (mChangeRightCompareSelectionCommand != null) return mChangeRightCompareSelectionCommand;
                mChangeRightCompareSelectionCommand = new RelayCommand<bool>(isChecked =>
                {
                    HandleExceptions(async () =>
                    {
                        await CompareSelectionChangedAsync(CompareSelectionType.Right, isChecked);
                    });
                });
                return mChangeRightCompareSelectionCommand;
            }
        }

        public ICommand DiscardTestCommand
        {
            get
            {
                if (mDiscardTestCommand != null) return mDiscardTestCommand;
                mDiscardTestCommand = new RelayCommand(() =>
                {
                    HandleExceptions(async () =>
                    {
                        var sm = SimpleIoc.Default.GetInstance<StateManager>();
                        var tm = SimpleIoc.Default.GetInstance<TestModel>();
                        // Confirmation dialog before discarding. Only a Negative result goes on to
                        // delete the test.
                        var dlg = new DialogViewModel(Resources.Common_Dialog_Delete_Recording_Title, Resources.Common_Dialog_Delete_Recording_Text, Resources.Button_Cancel, Resources.Button_Delete);
                        await sm.ShowDialogAsync(dlg).ConfigureAwait(false);
                        // The result is read from the dialog's Completion task rather than from
                        // the awaited call.
                        var result = dlg.Completion.Task.Result;
                        if (result != DialogResult.Negative) return;
                        await tm.DeleteAsync(TestBO).ConfigureAwait(false);
                        TestChanged?.Invoke(this, new TestChangedEventArgs());
                    });
                });
                return mDiscardTestCommand;
            }
        }


        /// <summary>
        /// Checking a box first verifies that the row's test has pressure data, using the same
        /// Count - Number index as SelectTestItemCommand. If the data is missing, it shows a
        /// dialog, resets the matching checkbox flag and returns without notifying the model.
        /// Unchecking goes straight to the model.
        /// </summary>
        private async Task CompareSelectionChangedAsync(CompareSelectionType type, bool isChecked)
        {
            var model = SimpleIoc.Default.GetInstance<TestModel>();
            var io = SimpleIoc.Default.GetInstance<IFileOperator>();
            if (isChecked)
            {
                var test = model.Tests[model.Tests.Count - Number];
                // Check if data exists
                if (!io.CheckIfPressureDataExists(test))
                {
                    var dlg = new DialogViewModel(Resources.TestDetail_MissingTitle, Resources.TestDetail_MissingData, Resources.Common_Ok);
                    await SimpleIoc.Default.GetInstance<StateManager>().ShowDialogAsync(dlg).ConfigureAwait(false);
                    if (type == CompareSelectionType.Left)
                    {
                        IsLeftCompareChecked = false;
                    }
                    else
                    {
                        IsRightCompareChecked = false;
                    }

                    return;
                }
            }

            // The model receives the row Number, not the list index.
            await model.CompareSelectionChangedAsync(Number, type, isChecked).ConfigureAwait(true);
        }
        
        /// <summary>
        /// A row has nothing to restore on resume.
        /// </summary>
        public override async Task OnResumeAsync()
        {
           
        }

        public override Task<bool> HandleNavigateAsync(INavigationState destination)
        {
            throw new NotSupportedException();
        }

        public override async Task OnSuspendAsync()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Empty event arguments; raising TestChanged is itself the signal.
    /// </summary>
    public class TestChangedEventArgs
    {

    }
}
