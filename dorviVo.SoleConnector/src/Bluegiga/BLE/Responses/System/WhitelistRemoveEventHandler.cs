/*
 * Delegate signature for handlers taking a sender and WhitelistRemoveEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void WhitelistRemoveEventHandler(object sender, WhitelistRemoveEventArgs e);
}
