/*
 * Delegate signature for handlers taking a sender and ChannelModeEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Test
{
    public delegate void ChannelModeEventHandler(object sender, ChannelModeEventArgs e);
}
