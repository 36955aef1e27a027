/*
 * Wraps one patient for a drop-down list, keeping display copies of the name, SSN and birthday
 * plus a search-selection flag that the view can bind to. The select command passes the original
 * patient object to whoever subscribed to SelectedEvent. Each setter raises PropertyChanged only
 * when the value really changes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace dorviVo.App.ViewModels
{
    public class PatientDropDownItemViewModel : BaseViewModel
    {
        private string mPatient;
        private string mSsn;
        private DateTime mBirthday;
        private bool mIsSearchSelected;
        private ICommand mSelectPatientCommand;

        /// <summary>
        /// Raised with the wrapped PatientBO when the select command runs; if nothing has
        /// subscribed, the ?. call does nothing.
        /// </summary>
        public event Action<PatientBO> SelectedEvent;

        /// <summary>
        /// The original patient object from the constructor, kept so selection hands back the
        /// object itself and not the edited display strings.
        /// </summary>
        public PatientBO PatientBO { get; }

        public string Patient
        {
            get => mPatient;
            set
            {
                if(mPatient == value)
                    return;
                mPatient = value;
                RaisePropertyChanged();
            }
        }

        public string Ssn
        {
            get => mSsn;
            set
            {
                if(mSsn == value)
                    return;
                mSsn = value;
                RaisePropertyChanged();
            }
        }

        public DateTime Birthday
        {
            get => mBirthday;
            set
            {
                if(mBirthday == value)
                    return;
                mBirthday = value;
                RaisePropertyChanged();
            }
        }

        public bool IsSearchSelected
        {
            get => mIsSearchSelected;
            set
            {
                if(mIsSearchSelected == value)
                    return;
                mIsSearchSelected = value;
                RaisePropertyChanged();
            }
        }

        public ICommand SelectPatientCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned after
                // that.
                return mSelectPatientCommand ?? (mSelectPatientCommand = new RelayCommand(
                           () =>
                           {
                               HandleExceptions(() =>
                               {
                                   SelectedEvent?.Invoke(PatientBO);
                               });
                           }));
            }
        }

        public PatientDropDownItemViewModel(PatientBO patient)
        {
            PatientBO = patient;
            // The fields are set directly, bypassing the setters, so no change notifications fire
            // during construction. For example, FirstName "Ana" and LastName "Roth" give "Ana
            // Roth". A null patient throws here.
            mPatient = patient.FirstName + " " + patient.LastName;
            mSsn = patient.SSN;
            mBirthday = patient.Birthday;
        }

        public override async Task OnResumeAsync()
        {
        }

        public override async Task OnSuspendAsync()
        {
        }
    }
}
