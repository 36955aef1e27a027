/*
 * Delegate signature for handlers taking a sender and SetTxpowerEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void SetTxpowerEventHandler(object sender, SetTxpowerEventArgs e);
}
