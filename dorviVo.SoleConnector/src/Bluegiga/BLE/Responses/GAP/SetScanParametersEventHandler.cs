/*
 * Delegate signature for handlers taking a sender and SetScanParametersEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void SetScanParametersEventHandler(object sender, SetScanParametersEventArgs e);
}
