/*
 * Carries a received byte list and its timestamp to event handlers. Both are set once in the
 * constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;

namespace dorviVo.SoleConnector.Adapter
{
    public class AdapterDataEventArgs : EventArgs
    {
        public IReadOnlyList<Byte> Data { get; private set; }
        public DateTime Timestamp { get; private set; }

        public AdapterDataEventArgs(IReadOnlyList<Byte> data, DateTime timestamp)
        {
            // A null list is refused here, but an empty list is accepted and stored as it is.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            Data = data;
            Timestamp = timestamp;
        }
    }
}
