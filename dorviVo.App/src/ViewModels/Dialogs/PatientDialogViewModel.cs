/*
 * Edits an existing patient or creates a new one, working on a copy of the chosen PatientBO so the
 * original stays unchanged until saving succeeds. SelectedPatient switches between creation mode
 * and editing a copy of another entry. SaveCommand validates the SSN, writes through PatientModel
 * and IFileOperator, and completes with Positive. CancelCommand and DeleteCommand report Cancel
 * and Negative, leaving any deletion to the caller.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using dorviVo.Base.FileOperator;
using dorviVo.App.Models;
using dorviVo.App.Properties;
using dorviVo.App.Utils.StateManager;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace dorviVo.App.ViewModels.Dialogs
{
    internal class PatientDialogViewModel : BaseViewModel, IDialog
    {
        /// <summary>
        /// Default birthday given to every newly created blank patient.
        /// </summary>
        private readonly DateTime DEFAULT_BIRTHDAY = new DateTime(2000, 1, 1);

        /// <summary>
        /// Characters rejected in an SSN during save; the same string is shown in the error
        /// message.
        /// </summary>
        private const string INVALID_FILENAME_CHARACTERS_STR = @"\/:*?""<>|";
        private readonly char[] INVALID_FILENAME_CHARACTERS = INVALID_FILENAME_CHARACTERS_STR.ToCharArray();
        private KeyValuePair<PatientBO.GenderEnum, string> mSelectedGender;
        private PatientBO mSelectedPatient;
        private string mErrorMessage;
        private IList<PatientBO> mAllPatients;
        private ICommand mSaveCommand;
        private ICommand mCancelCommand;
        private ICommand mDeleteCommand;

        /// <summary>
        /// Only Male and Female are offered, so a patient whose gender is missing from this list
        /// makes the First lookups throw.
        /// </summary>
        public IEnumerable<KeyValuePair<PatientBO.GenderEnum, string>> Genders { get; } = new List<KeyValuePair<PatientBO.GenderEnum, string>>
        {
            new KeyValuePair<PatientBO.GenderEnum, string>(PatientBO.GenderEnum.Male, Resources.Settings_Male),
            new KeyValuePair<PatientBO.GenderEnum, string>(PatientBO.GenderEnum.Female, Resources.Settings_Female),
        };

        /// <summary>
        /// With a patient, the dialog edits a copy and selects the entry in allPatients that has
        /// the same SSN; First throws if no such entry exists. Without a patient, it starts in
        /// creation mode with a blank record.
        /// </summary>
        public PatientDialogViewModel(PatientBO patient, IList<PatientBO> allPatients)
        {
            OriginalPatient = patient;
            AllPatients = allPatients;
            IsInCreationMode = patient == null;
            if (patient != null)
            {
                var patientCopy = new PatientBO();
                patient.CopyTo(ref patientCopy);
                Patient = patientCopy;
                mSelectedPatient = AllPatients.First(p => p.SSN == patient.SSN);
            }
            else
            {
                Patient = new PatientBO
                {
                    Birthday = DEFAULT_BIRTHDAY,
                };
            }

            SelectedGender = Genders.First(kvp => kvp.Key == Patient.Gender);
        }

        public override async Task OnResumeAsync() { }
        public override async Task OnSuspendAsync() { }

        private PatientBO OriginalPatient { get; }
        public PatientBO Patient { get; private set; }
        
        public bool IsInCreationMode { get; private set; }

        /// <summary>
        /// The setter writes the gender into Patient but raises no change event; SelectedPatient
        /// raises it after switching records.
        /// </summary>
        public KeyValuePair<PatientBO.GenderEnum, string> SelectedGender
        {
            get => mSelectedGender;
            set
            {
                if (mSelectedGender.Key == value.Key && mSelectedGender.Value == value.Value)
                    return;

                mSelectedGender = value;
                Patient.Gender = value.Key;
            }
        }
        /// <summary>
        /// The only field wrapper that raises its own change event, so trimming during save updates
        /// the view. Each change is also logged to the console.
        /// </summary>
        public string SSN
        {
            get => Patient.SSN;
            set
            {
                if (Patient.SSN == value)
                    return;

                Console.WriteLine("SSN Property Changed: \"" + Patient.SSN + "\" -> \"" + value + "\"");
                Patient.SSN = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// These pass straight through to the current Patient without notification. Because Patient
        /// is replaced when SelectedPatient changes, the view is refreshed there.
        /// </summary>
        public DateTime Birthday { get => Patient.Birthday; set => Patient.Birthday = value; }
        public string FirstName { get => Patient.FirstName; set => Patient.FirstName = value; }
        public string LastName { get => Patient.LastName; set => Patient.LastName = value; }
        public string Comment { get => Patient.Comment; set => Patient.Comment = value; }

        /// <summary>
        /// Choosing null starts a blank record in creation mode with the first gender, Male.
        /// Choosing an entry loads a copy and switches to editing. All dependent properties are
        /// then re-raised so the view reloads.
        /// </summary>
        public PatientBO SelectedPatient
        {
            get => mSelectedPatient;
            set
            {
                if (mSelectedPatient == value)
                    return;

                mSelectedPatient = value;
                if (value == null)
                {
                    Patient = new PatientBO()
                    {
                        Birthday = DEFAULT_BIRTHDAY,
                    };
                    SelectedGender = Genders.First();
                    IsInCreationMode = true;
                }
                else
                {
                    var p = new PatientBO();
                    value.CopyTo(ref p);
                    Patient = p;
                    SelectedGender = Genders.First(kvp => kvp.Key == Patient.Gender);
                    IsInCreationMode = false;
                }
                RaisePropertyChanged(nameof(SelectedPatient));
                RaisePropertyChanged(nameof(SelectedGender));
                RaisePropertyChanged(nameof(SSN));
                RaisePropertyChanged(nameof(Birthday));
                RaisePropertyChanged(nameof(FirstName));
                RaisePropertyChanged(nameof(LastName));
                RaisePropertyChanged(nameof(Comment));
                RaisePropertyChanged(nameof(IsInCreationMode));
            }
        }

        public string ErrorMessage
        {
            get => mErrorMessage;
            set
            {
                if (mErrorMessage == value)
                    return;

                mErrorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }
        public IList<PatientBO> AllPatients
        {
            get => mAllPatients;
            private set
            {
                if (mAllPatients == value)
                    return;

                mAllPatients = value;
                RaisePropertyChanged(nameof(AllPatients));
            }
        }
        public ICommand SaveCommand
        {
            get
            {
                if (mSaveCommand == null)
                {
                    // Validation runs in this order: trim the SSN, reject an empty one, reject one
                    // longer than fo.MaxClientSSNLength, then reject the file-name characters
                    // listed above. The first failure sets ErrorMessage and stops.
                    mSaveCommand = new RelayCommand(async () =>
                    {
                        try
                        {
                            var fo = SimpleIoc.Default.GetInstance<IFileOperator>();
                            if (!string.IsNullOrEmpty(SSN))
                                SSN = SSN.Trim();

                            if (string.IsNullOrWhiteSpace(SSN))
                            {
                                ErrorMessage = Resources.PatientDialog_MissingSSN;
                                return;
                            }

                            if (SSN.Length > fo.MaxClientSSNLength)
                            {
                                ErrorMessage = string.Format(CultureInfo.InvariantCulture, Resources.PatientDialog_SSN_Too_Long, fo.MaxClientSSNLength);
                                return;
                            }

                            if (SSN.IndexOfAny(INVALID_FILENAME_CHARACTERS) != -1)
                            {
                                ErrorMessage = string.Format(CultureInfo.InvariantCulture, Resources.PatientDialog_SSN_Contains_Invalid_Char, INVALID_FILENAME_CHARACTERS_STR);
                                return;
                            }

                            var pm = SimpleIoc.Default.GetInstance<PatientModel>();
                            if (IsInCreationMode)
                            {
                                // In creation mode, the patient folder is created before the
                                // record, and an I/O failure aborts the save. Only Success
                                // completes the dialog; a duplicate SSN or any other result shows
                                // a message.
                                var datafolder = fo.BuildPatientPath(Patient);
                                try
                                {
                                    Directory.CreateDirectory(datafolder);
                                }
                                catch (Exception)
                                {
                                    ErrorMessage = Resources.PatientDialog_IOError;
                                    return;
                                }

                                var createResult = await pm.CreateAsync(Patient).ConfigureAwait(false);
                                switch (createResult)
                                {
                                    case PatientModel.CreateResultEnum.Success:
                                        Completion.TrySetResult(DialogResult.Positive);
                                        return;

                                    case PatientModel.CreateResultEnum.SsnAlreadyExists:
                                        ErrorMessage = Resources.PatientDialog_DuplicateSSN;
                                        return;

                                    case PatientModel.CreateResultEnum.OtherError:
                                    default:
                                        ErrorMessage = Resources.PatientDialog_CreateError;
                                        return;
                                }
                            }
                            else if (SelectedPatient?.SSN != SSN) // ssn already changed?
                            {
                                var updateResult = await pm.ProbeUpdateAsync(Patient).ConfigureAwait(false);
                                switch (updateResult)
                                {
                                    case PatientModel.UpdateResultEnum.SsnAlreadyExists:
                                        ErrorMessage = Resources.PatientDialog_DuplicateSSN;
                                        return;

                                    case PatientModel.UpdateResultEnum.OtherError:
                                    default:
                                        ErrorMessage = Resources.PatientDialog_UpdateError;
                                        return;

                                    case PatientModel.UpdateResultEnum.Success:
                                        try
                                        {
                                            await fo.RelocatePatientAsync(SelectedPatient, Patient).ConfigureAwait(false);
                                        }
                                        catch (Exception)
                                        {
                                            ErrorMessage = Resources.PatientDialog_IOError;
                                            return;
                                        }
                                        break;
                                }
                            }

                            // Every edit, with or without an SSN change, ends with UpdateAsync.
                            // The dialog completes with Positive only when that update returns
                            // Success.
                            var saveResult = await pm.UpdateAsync(Patient).ConfigureAwait(false);
                            switch (saveResult)
                            {
                                case PatientModel.UpdateResultEnum.SsnAlreadyExists:
                                    ErrorMessage = Resources.PatientDialog_DuplicateSSN;
                                    return;

                                case PatientModel.UpdateResultEnum.OtherError:
                                default:
                                    ErrorMessage = Resources.PatientDialog_UpdateError;
                                    return;

                                case PatientModel.UpdateResultEnum.Success:
                                    break;
                            }
                            Completion.TrySetResult(DialogResult.Positive);
                        }
                        catch (Exception e)
                        {
                            ErrorMessage = e.Message;
                        }
                    });
                }
                return mSaveCommand;
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                if (mCancelCommand == null)
                {
                    mCancelCommand = new RelayCommand(() =>
                    {
                        // Completion is read without a null check, so it must be set before this
                        // command runs.
                        Completion.TrySetResult(DialogResult.Cancel);
                    });
                }
                return mCancelCommand;
            }
        }
        public ICommand DeleteCommand
        {
            get
            {
                if (mDeleteCommand == null)
                {
                    mDeleteCommand = new RelayCommand(() =>
                    {
                        try
                        {
                            // In creation mode there is nothing to delete, so the command breaks
                            // into an attached debugger and returns.
                            if (IsInCreationMode)
                            {
                                Debugger.Break();
                                return;
                            }
                            // Negative only reports the request; this view model deletes nothing
                            // itself.
                            Completion.TrySetResult(DialogResult.Negative);
                        }
                        catch (Exception e)
                        {
                            ErrorMessage = e.Message;
                        }
                    });
                }
                return mDeleteCommand;
            }
        }
        public TaskCompletionSource<DialogResult> Completion { get; set; }
    }
}
