/*
 * Delegate signature for handlers taking a sender and WhitelistAppendEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void WhitelistAppendEventHandler(object sender, WhitelistAppendEventArgs e);
}
