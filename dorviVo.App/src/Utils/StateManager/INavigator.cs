using System.Threading;
using System.Threading.Tasks;

namespace dorviVo.App.Utils.StateManager
{
    /// <summary>
    /// Shows what the StateManager navigates to: sub contents, dialogs and the busy mode.
    /// </summary>
    public interface INavigator
    {
        Task OnNavigateAsync(INavigationState destination);

        Task<DialogResult> OnShowDialogAsync(IDialog dialog);

        void EnterBusyMode();

        void EnterBusyMode(CancellationTokenSource cancellationToken);

        void LeaveBusyMode();

        void SetBusyProgress(string progress);

        bool IsRecording { get; set; }

        bool IsSyncing { get; set; }

        bool IsSavePossible { get; set; }
    }
}
