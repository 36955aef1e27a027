/*
 * Delegate signature for handlers taking a sender and Test DebugEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Test
{
    public delegate void DebugEventHandler(object sender, DebugEventArgs e);
}
