/*
 * Delegate signature for handlers taking a sender and ConnectSelectiveEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void ConnectSelectiveEventHandler(object sender, ConnectSelectiveEventArgs e);
}
