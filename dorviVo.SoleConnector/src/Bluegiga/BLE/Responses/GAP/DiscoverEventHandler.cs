/*
 * Delegate signature for handlers taking a sender and DiscoverEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void DiscoverEventHandler(object sender, DiscoverEventArgs e);
}
