/*
 * Abstract view model doubling as a navigation state; subclasses must implement
 * HandleNavigateAsync for a destination.
 */
using dorviVo.App.Utils.StateManager;
using System.Threading.Tasks;

namespace dorviVo.App.ViewModels
{
    public abstract class SubContentViewModel: BaseViewModel, INavigationState
    {
        /* Methods */
        public abstract Task<bool> HandleNavigateAsync(INavigationState destination);

    }
}
