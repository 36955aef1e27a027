/*
 * A nullable sync flag, the result of RequestSyncStatusAsync.
 */
namespace dorviVo.Base.SoleConnector
{
    public interface ISoleDeviceSyncStatus
    {
        bool? IsSyncing { get; }
    }
}
