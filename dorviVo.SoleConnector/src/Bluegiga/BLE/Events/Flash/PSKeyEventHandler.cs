/*
 * Delegate signature for handlers taking a sender and PSKeyEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Flash
{
    public delegate void PSKeyEventHandler(object sender, PSKeyEventArgs e);
}
