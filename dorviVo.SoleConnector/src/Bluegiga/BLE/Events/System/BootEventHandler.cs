/*
 * Delegate signature for handlers taking a sender and System BootEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.System
{
    public delegate void BootEventHandler(object sender, BootEventArgs e);
}
