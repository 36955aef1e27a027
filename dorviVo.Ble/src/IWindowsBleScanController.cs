/*
 * Declares scan setup with discovery and removal callbacks, plus start and stop.
 */
namespace dorviVo.Ble
{
    using System;
    using dorviVo.Base.SoleConnector;

    public interface IWindowsBleScanController
    {
        void SetupScan(Action<ISoleDevice> soleDiscoveredCallback, Action<string> mSoleRemovedCallback);
        void StartScan();
        void StopScan();
    }
}
