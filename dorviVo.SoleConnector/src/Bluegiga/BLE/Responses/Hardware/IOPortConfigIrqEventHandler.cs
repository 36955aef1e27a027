/*
 * Delegate signature for handlers taking a sender and IOPortConfigIrqEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void IOPortConfigIrqEventHandler(object sender, IOPortConfigIrqEventArgs e);
}
