/*
 * Holds what starting a recording produced: the record id, a start timestamp, and a latency for
 * the right and for the left side. The timing values default to long.MaxValue and change only
 * through the four-argument constructor.
 */
using dorviVo.Base.SoleConnector;
using System;

namespace dorviVo.App
{
    public class RecordingStartResult : IRecordingStartResult
    {
        public Guid RecordId { get; } = Guid.Empty;

        public long StartRecordingTimestamp { get; private set; } = long.MaxValue;
        public long StartRecordingLatencyRight { get; private set; } = long.MaxValue;
        public long StartRecordingLatencyLeft { get; private set; } = long.MaxValue;

        /// <summary>
        /// Only the id is set, so all three timings stay at long.MaxValue.
        /// </summary>
        public RecordingStartResult(Guid recordId)
        {
            this.RecordId = recordId;
        }
        public RecordingStartResult(Guid recordId, long startRecordingTimestamp, long startRecordingLatencyRight, long startRecordingLatencyLeft)
        {
            this.RecordId = recordId;
            this.StartRecordingTimestamp = startRecordingTimestamp;
            this.StartRecordingLatencyRight = startRecordingLatencyRight;
            this.StartRecordingLatencyLeft = startRecordingLatencyLeft;
        }
    }
}
