/*
 * Delegate signature for handlers taking a sender and PSEraseAllEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public delegate void PSEraseAllEventHandler(object sender, PSEraseAllEventArgs e);
}
