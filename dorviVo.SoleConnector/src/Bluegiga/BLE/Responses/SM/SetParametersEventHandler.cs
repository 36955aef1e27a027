/*
 * Delegate signature for handlers taking a sender and SetParametersEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM
{
    public delegate void SetParametersEventHandler(object sender, SetParametersEventArgs e);
}
