/*
 * Delegate signature for handlers taking a sender and DisconnectEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public delegate void DisconnectEventHandler(object sender, DisconnectEventArgs e);
}
