/*
 * Dialog that exposes a given content stream for display and reports Cancel through Completion
 * when closed.
 */
using GalaSoft.MvvmLight.Command;
using dorviVo.App.Utils.StateManager;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;

namespace dorviVo.App.ViewModels.Dialogs
{
    public class HelpDialogViewModel : BaseViewModel, IDialog
    {
        private ICommand mCloseCommand;
        /// <summary>
        /// Held exactly as passed to the constructor; this view model neither reads nor disposes
        /// it.
        /// </summary>
        public Stream Content { get; }
        /// <summary>
        /// Closing always reports Cancel, and nothing happens while Completion is null.
        /// </summary>
        public ICommand CloseCommand => mCloseCommand = mCloseCommand ?? new RelayCommand(() => Completion?.TrySetResult(DialogResult.Cancel));
        public TaskCompletionSource<DialogResult> Completion { get; set; }


        public HelpDialogViewModel(Stream content)
        {
            Content = content;
        }

        public override async Task OnResumeAsync() { }
        public override async Task OnSuspendAsync() { }
    }
}
