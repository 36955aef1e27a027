/*
 * Delegate signature for handlers taking a sender and RawRXEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Connection
{
    public delegate void RawRXEventHandler(object sender, RawRXEventArgs e);
}
