/*
 * Delegate signature for handlers taking a sender and IOPortConfigFunctionEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void IOPortConfigFunctionEventHandler(object sender, IOPortConfigFunctionEventArgs e);
}
