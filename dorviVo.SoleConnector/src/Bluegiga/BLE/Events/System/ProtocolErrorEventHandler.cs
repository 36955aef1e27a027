/*
 * Delegate signature for handlers taking a sender and ProtocolErrorEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.System
{
    public delegate void ProtocolErrorEventHandler(object sender, ProtocolErrorEventArgs e);
}
