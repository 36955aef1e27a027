/*
 * Delegate signature for handlers taking a sender and System DebugEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.System
{
    public delegate void DebugEventHandler(object sender, DebugEventArgs e);
}
