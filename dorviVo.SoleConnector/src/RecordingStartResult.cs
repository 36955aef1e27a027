/*
 * Carries the ID of a newly started record and, optionally, a start timestamp and a start latency
 * for each side.
 */
namespace dorviVo.SoleConnector
{
    using System;
    using dorviVo.Base.SoleConnector;

    public class RecordingStartResult : IRecordingStartResult
    {
        /// <summary>
        /// Only the ID is set, so the timestamp and both latencies keep their long.MaxValue
        /// defaults.
        /// </summary>
        public RecordingStartResult(Guid recordId)
        {
            RecordId = recordId;
        }

        public RecordingStartResult(Guid recordId, long startRecordingTimestamp, long startRecordingLatencyRight, long startRecordingLatencyLeft)
        {
            RecordId = recordId;
            StartRecordingTimestamp = startRecordingTimestamp;
            StartRecordingLatencyRight = startRecordingLatencyRight;
            StartRecordingLatencyLeft = startRecordingLatencyLeft;
        }

        /// <summary>
        /// Guid.Empty is only the initializer; both constructors overwrite it.
        /// </summary>
        public Guid RecordId { get; } = Guid.Empty;

        public long StartRecordingTimestamp { get; private set; } = long.MaxValue;

        public long StartRecordingLatencyRight { get; private set; } = long.MaxValue;

        public long StartRecordingLatencyLeft { get; private set; } = long.MaxValue;
    }
}
