/*
 * Delegate signature for handlers taking a sender and RawTXEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public delegate void RawTXEventHandler(object sender, RawTXEventArgs e);
}
