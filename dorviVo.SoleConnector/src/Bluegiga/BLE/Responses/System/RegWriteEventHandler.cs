/*
 * Delegate signature for handlers taking a sender and RegWriteEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void RegWriteEventHandler(object sender, RegWriteEventArgs e);
}
