/*
 * Delegate signature for handlers taking a sender and ConnectDirectEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void ConnectDirectEventHandler(object sender, ConnectDirectEventArgs e);
}
