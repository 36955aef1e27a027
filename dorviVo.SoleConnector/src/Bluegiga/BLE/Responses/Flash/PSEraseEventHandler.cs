/*
 * Delegate signature for handlers taking a sender and PSEraseEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public delegate void PSEraseEventHandler(object sender, PSEraseEventArgs e);
}
