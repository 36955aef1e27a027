/*
 * Contract for a disposable byte transport that sends data and reports received data, sent data
 * and readiness through events.
 */
using System;
using System.Collections.Generic;

namespace dorviVo.SoleConnector.Adapter
{
    public interface IAdapter : IDisposable
    {
        event EventHandler<AdapterDataEventArgs> DataReceived;

        event EventHandler<AdapterDataEventArgs> DataSent;

        event EventHandler<AdapterIsReadyChangedEventArgs> IsReadyChanged;

        bool IsDisposed { get; }

        bool IsReady { get; }

        void Send(IReadOnlyList<byte> data);

        void ClosePort();
    }

}
