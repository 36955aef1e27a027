/*
 * Identifies a started recording by Guid and gives its start timestamp plus a separate latency for
 * each side.
 */
namespace dorviVo.Base.SoleConnector
{
    using System;

    public interface IRecordingStartResult
    {
        Guid RecordId { get; }

        long StartRecordingTimestamp { get; }

        long StartRecordingLatencyRight { get; }

        long StartRecordingLatencyLeft { get; }
    }
}
