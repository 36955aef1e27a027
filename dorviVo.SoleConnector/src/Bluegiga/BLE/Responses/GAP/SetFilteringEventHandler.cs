/*
 * Delegate signature for handlers taking a sender and SetFilteringEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void SetFilteringEventHandler(object sender, SetFilteringEventArgs e);
}
