/*
 * Delegate signature for handlers taking a sender and DFU BootEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.DFU
{
    public delegate void BootEventHandler(object sender, BootEventArgs e);
}
