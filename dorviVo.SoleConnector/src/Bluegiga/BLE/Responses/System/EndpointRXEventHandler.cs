/*
 * Delegate signature for handlers taking a sender and EndpointRXEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void EndpointRXEventHandler(object sender, EndpointRXEventArgs e);
}
