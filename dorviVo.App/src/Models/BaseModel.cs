/*
 * Base for models that initialize synchronously and shut down asynchronously.
 */
using System.Threading.Tasks;

namespace dorviVo.App.Models
{
    public abstract class BaseModel
    {
        public abstract void Initialize();
        public abstract Task ShutDownAsync();
    }
}
