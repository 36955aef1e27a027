/*
 * Delegate signature for handlers taking a sender and PasskeyDisplayEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.SM
{
    public delegate void PasskeyDisplayEventHandler(object sender, PasskeyDisplayEventArgs e);
}
