/*
 * Delegate signature for handlers taking a sender and VersionUpdateEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public delegate void VersionUpdateEventHandler(object sender, VersionUpdateEventArgs e);
}
