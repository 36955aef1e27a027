/*
 * Delegate signature for handlers taking a sender and BondingFailEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.SM
{
    public delegate void BondingFailEventHandler(object sender, BondingFailEventArgs e);
}
