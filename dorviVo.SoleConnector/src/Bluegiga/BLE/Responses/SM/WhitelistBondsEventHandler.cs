/*
 * Delegate signature for handlers taking a sender and WhitelistBondsEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM
{
    public delegate void WhitelistBondsEventHandler(object sender, WhitelistBondsEventArgs e);
}
