/*
 * Delegate signature for handlers taking a sender and Connection StatusEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Connection
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
}
