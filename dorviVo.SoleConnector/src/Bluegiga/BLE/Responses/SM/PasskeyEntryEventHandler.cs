/*
 * Delegate signature for handlers taking a sender and PasskeyEntryEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM
{
    public delegate void PasskeyEntryEventHandler(object sender, PasskeyEntryEventArgs e);
}
