/*
 * Delegate signature for handlers taking a sender and IOPortWriteEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void IOPortWriteEventHandler(object sender, IOPortWriteEventArgs e);
}
