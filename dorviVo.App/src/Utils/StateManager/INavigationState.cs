using System.Threading.Tasks;

namespace dorviVo.App.Utils.StateManager
{
    /// <summary>
    /// A place the StateManager can navigate to and leave.
    /// </summary>
    public interface INavigationState
    {
        /// <summary>
        /// Asked before this state is left; false keeps this state current.
        /// </summary>
        Task<bool> HandleNavigateAsync(INavigationState destination);
    }
}
