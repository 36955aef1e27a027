/*
 * Delegate signature for handlers taking a sender and PSLoadEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public delegate void PSLoadEventHandler(object sender, PSLoadEventArgs e);
}
