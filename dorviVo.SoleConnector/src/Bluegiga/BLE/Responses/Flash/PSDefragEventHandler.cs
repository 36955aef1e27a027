/*
 * Delegate signature for handlers taking a sender and PSDefragEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public delegate void PSDefragEventHandler(object sender, PSDefragEventArgs e);
}
