/*
 * Delegate signature for handlers taking a sender and IOPortConfigDirectionEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void IOPortConfigDirectionEventHandler(object sender, IOPortConfigDirectionEventArgs e);
}
