/*
 * Delegate signature for handlers taking a sender and SendEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Attributes
{
    public delegate void SendEventHandler(object sender, SendEventArgs e);
}
