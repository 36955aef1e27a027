/*
 * Delegate signature for handlers taking a sender and GetBondsEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM
{
    public delegate void GetBondsEventHandler(object sender, GetBondsEventArgs e);
}
