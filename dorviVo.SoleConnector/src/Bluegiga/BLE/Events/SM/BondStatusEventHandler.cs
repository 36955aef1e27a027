/*
 * Delegate signature for handlers taking a sender and BondStatusEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.SM
{
    public delegate void BondStatusEventHandler(object sender, BondStatusEventArgs e);
}
