/*
 * Delegate signature for handlers taking a sender and IndicateConfirmEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void IndicateConfirmEventHandler(object sender, IndicateConfirmEventArgs e);
}
