/*
 * Delegate signature for handlers taking a sender and EndpointWatermarkRXEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.System
{
    public delegate void EndpointWatermarkRXEventHandler(object sender, EndpointWatermarkRXEventArgs e);
}
