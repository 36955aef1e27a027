/*
 * Delegate signature for handlers taking a sender and IOPortReadEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void IOPortReadEventHandler(object sender, IOPortReadEventArgs e);
}
