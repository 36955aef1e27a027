/*
 * Delegate signature for handlers taking a sender and EndpointWatermarkTXEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.System
{
    public delegate void EndpointWatermarkTXEventHandler(object sender, EndpointWatermarkTXEventArgs e);
}
