/*
 * Delegate signature for handlers taking a sender and Attributes StatusEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Attributes
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);
}
