/*
 * Delegate signature for handlers taking a sender and ChannelMapSetEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public delegate void ChannelMapSetEventHandler(object sender, ChannelMapSetEventArgs e);
}
