/*
 * Delegate signature for handlers taking a sender and IOPortIrqDirectionEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void IOPortIrqDirectionEventHandler(object sender, IOPortIrqDirectionEventArgs e);
}
