/*
 * Delegate signature for handlers taking a sender and GetInfoEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void GetInfoEventHandler(object sender, GetInfoEventArgs e);
}
