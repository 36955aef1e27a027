/*
 * Delegate signature for handlers taking a sender and GetConnectionsEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void GetConnectionsEventHandler(object sender, GetConnectionsEventArgs e);
}
