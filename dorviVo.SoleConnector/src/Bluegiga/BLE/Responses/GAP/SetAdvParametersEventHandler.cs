/*
 * Delegate signature for handlers taking a sender and SetAdvParametersEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void SetAdvParametersEventHandler(object sender, SetAdvParametersEventArgs e);
}
