/*
 * Delegate signature for handlers taking a sender and ChannelMapGetEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public delegate void ChannelMapGetEventHandler(object sender, ChannelMapGetEventArgs e);
}
