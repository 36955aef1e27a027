/*
 * Delegate signature for handlers taking a sender and SetModeEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void SetModeEventHandler(object sender, SetModeEventArgs e);
}
