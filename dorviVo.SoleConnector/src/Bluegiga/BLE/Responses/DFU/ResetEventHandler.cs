/*
 * Delegate signature for handlers taking a sender and DFU ResetEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.DFU
{
    public delegate void ResetEventHandler(object sender, ResetEventArgs e);
}
