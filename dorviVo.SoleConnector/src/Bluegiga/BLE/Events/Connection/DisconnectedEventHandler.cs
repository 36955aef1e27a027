/*
 * Delegate signature for handlers taking a sender and DisconnectedEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Connection
{
    public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);
}
