using System.Collections.Generic;

namespace dorviVo.Base.Utils
{
    /// <summary>
    /// Provide long running queue states as status for the app.
    /// </summary>
    public interface IQueueStatusProvider
    {
        /// <summary>
        /// Get the list of all queue names. If the value is null, the queue is running.
        /// </summary>
        IEnumerable<KeyValuePair<string, int?>> GetQueueLengths();
    }
}
