/*
 * Carries a ready flag and the time it was observed to event handlers. Both values are fixed at
 * construction.
 */
using System;

namespace dorviVo.SoleConnector.Adapter
{
    public class AdapterIsReadyChangedEventArgs : EventArgs
    {
        public Boolean IsReady { get; private set; }
        public DateTime Timestamp { get; private set; }

        public AdapterIsReadyChangedEventArgs(Boolean isReady, DateTime timestamp)
        {
            IsReady = isReady;
            Timestamp = timestamp;
        }
    }
}
