/*
 * Delegate signature for handlers taking a sender and IOPortIrqEnableEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void IOPortIrqEnableEventHandler(object sender, IOPortIrqEnableEventArgs e);
}
