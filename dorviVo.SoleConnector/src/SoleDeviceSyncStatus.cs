/*
 * Wraps one nullable syncing flag that is fixed at construction and may be null.
 */
using dorviVo.Base.SoleConnector;

namespace dorviVo.SoleConnector
{
    internal class SoleDeviceSyncStatus : ISoleDeviceSyncStatus
    {
        public bool? IsSyncing { get; }

        public SoleDeviceSyncStatus(bool? isSyncing)
        {
            IsSyncing = isSyncing;
        }
    }
}
