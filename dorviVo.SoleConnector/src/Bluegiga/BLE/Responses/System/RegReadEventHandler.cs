/*
 * Delegate signature for handlers taking a sender and RegReadEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void RegReadEventHandler(object sender, RegReadEventArgs e);
}
