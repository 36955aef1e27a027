/*
 * Delegate types for callbacks that carry a device status or a connection state.
 */
namespace dorviVo.Base.SoleConnector
{
    public delegate void DeviceStatusChangedEvent(ISoleDeviceStatus deviceStatus);

    public delegate void ConnectionStateChangedEvent(SoleConnectionState state);
}
