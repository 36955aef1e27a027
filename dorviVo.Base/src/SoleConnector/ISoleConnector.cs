/*
 * Scans for devices with discovery and removal callbacks, opens a connection, and shuts down.
 * Connect is synchronous, unlike every other member, and returns the ISoleConnection directly.
 */
namespace dorviVo.Base.SoleConnector
{
    using System;
    using System.Threading.Tasks;

    public interface ISoleConnector
    {
        Task<bool> StartScanningAsync(Action<ISoleDevice> soleDiscoveredCallback, Action<string> onSoleRemoved);

        Task StopScanningAsync();

        ISoleConnection Connect(ISoleDevice device, Action connectionLostHandler, Action connectionEstablishedHandler, Action<ISoleDeviceStatus> deviceStatusHandler);

        Task ShutdownAsync();
    }
}
