/*
 * Delegate signature for handlers taking a sender and GroupFoundEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient
{
    public delegate void GroupFoundEventHandler(object sender, GroupFoundEventArgs e);
}
