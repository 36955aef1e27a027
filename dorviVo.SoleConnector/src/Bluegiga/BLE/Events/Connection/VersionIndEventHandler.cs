/*
 * Delegate signature for handlers taking a sender and VersionIndEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Connection
{
    public delegate void VersionIndEventHandler(object sender, VersionIndEventArgs e);
}
