/*
 * Delegate signature for handlers taking a sender and EndpointSetWatermarksEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void EndpointSetWatermarksEventHandler(object sender, EndpointSetWatermarksEventArgs e);
}
