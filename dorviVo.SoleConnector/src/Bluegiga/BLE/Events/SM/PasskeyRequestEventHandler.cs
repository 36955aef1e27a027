/*
 * Delegate signature for handlers taking a sender and PasskeyRequestEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.SM
{
    public delegate void PasskeyRequestEventHandler(object sender, PasskeyRequestEventArgs e);
}
