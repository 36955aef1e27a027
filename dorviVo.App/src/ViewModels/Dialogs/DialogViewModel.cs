/*
 * Generic yes/no/cancel dialog whose three commands report a DialogResult through the Completion
 * task source. It uses placeholder texts in design mode and the constructor arguments otherwise.
 * Optional negative and cancel texts may stay null.
 */
using GalaSoft.MvvmLight.CommandWpf;
using dorviVo.App.Utils.StateManager;
using System.Threading.Tasks;
using System.Windows.Input;

namespace dorviVo.App.ViewModels.Dialogs
{
    internal class DialogViewModel : BaseViewModel, IDialog
    {
        private ICommand mNegativeCommand;
        private ICommand mPositiveCommand;
        private ICommand mCancelCommand;

        public DialogViewModel(string title, string message, string positiveText, string negativeText = null, string cancelText = null)
        {
            if (IsInDesignMode)
            {
                // Code runs in Blend --> create design time data.
                Title = "title";
                Message = "message";
                PositiveText = "yesText";
                NegativeText = "noText";
                CancelText = "cancelText";
            }
            else
            {
                // Code runs "for real"
                Title = title;
                Message = message;
                PositiveText = positiveText;
                NegativeText = negativeText;
                CancelText = cancelText;
            }
        }

        /// <summary>
        /// Set only in the constructor and never change afterwards, so no change notification is
        /// raised.
        /// </summary>
        public string Title { get; }
        public string Message { get; }
        public string PositiveText { get; }
        public string NegativeText { get; }
        public string CancelText { get; }

        /// <summary>
        /// Each command is created on first access and reused afterwards. TrySetResult keeps only
        /// the first answer, and while Completion is null the commands do nothing.
        /// </summary>
        public ICommand NegativeCommand => mNegativeCommand = mNegativeCommand ?? new RelayCommand(() => Completion?.TrySetResult(DialogResult.Negative));
        public ICommand PositiveCommand => mPositiveCommand = mPositiveCommand ?? new RelayCommand(() => Completion?.TrySetResult(DialogResult.Positive));
        public ICommand CancelCommand => mCancelCommand = mCancelCommand ?? new RelayCommand(() => Completion?.TrySetResult(DialogResult.Cancel));
        /// <summary>
        /// Must be assigned by whoever shows the dialog before any command can deliver a result.
        /// </summary>
        public TaskCompletionSource<DialogResult> Completion { get; set; }

        public override async Task OnResumeAsync() { }
        public override async Task OnSuspendAsync() { }
    }
}
