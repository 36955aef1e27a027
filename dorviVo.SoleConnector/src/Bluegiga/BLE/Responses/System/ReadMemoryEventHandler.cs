/*
 * Delegate signature for handlers taking a sender and ReadMemoryEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void ReadMemoryEventHandler(object sender, ReadMemoryEventArgs e);
}
