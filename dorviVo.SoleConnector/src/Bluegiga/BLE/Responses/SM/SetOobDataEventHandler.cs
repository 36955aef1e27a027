/*
 * Delegate signature for handlers taking a sender and SetOobDataEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM
{
    public delegate void SetOobDataEventHandler(object sender, SetOobDataEventArgs e);
}
