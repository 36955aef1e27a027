/*
 * Delegate signature for handlers taking a sender and EndpointTXEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void EndpointTXEventHandler(object sender, EndpointTXEventArgs e);
}
