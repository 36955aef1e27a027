/*
 * Holds a port name and a callback for each discovered device. It has no completion task, so
 * rejecting it falls back to the base no-op.
 */
using System;
using dorviVo.Base.SoleConnector;

namespace dorviVo.SoleConnector.Commands
{
    internal class StartScanningCommand : BaseCommand
    {
        public string PortName { get; }
        public Action<ISoleDevice> SoleDiscoveredCallback { get; }

        public StartScanningCommand(string portName, Action<ISoleDevice> soleDiscoveredCallback)
        {
            PortName = portName;
            SoleDiscoveredCallback = soleDiscoveredCallback;
        }
    }
}
