using System.Threading.Tasks;

namespace dorviVo.App.Utils.StateManager
{
    /// <summary>
    /// The destination that ends the application; it is never left again.
    /// </summary>
    public class ShutdownNavigationState : INavigationState
    {
        public Task<bool> HandleNavigateAsync(INavigationState destination)
        {
            return Task.FromResult(false);
        }
    }
}
