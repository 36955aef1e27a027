/*
 * Delegate signature for handlers taking a sender and SetAdvDataEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void SetAdvDataEventHandler(object sender, SetAdvDataEventArgs e);
}
