/*
 * Delegate signature for handlers taking a sender and WhitelistClearEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void WhitelistClearEventHandler(object sender, WhitelistClearEventArgs e);
}
