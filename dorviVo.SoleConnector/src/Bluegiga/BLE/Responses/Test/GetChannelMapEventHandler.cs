/*
 * Delegate signature for handlers taking a sender and GetChannelMapEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Test
{
    public delegate void GetChannelMapEventHandler(object sender, GetChannelMapEventArgs e);
}
