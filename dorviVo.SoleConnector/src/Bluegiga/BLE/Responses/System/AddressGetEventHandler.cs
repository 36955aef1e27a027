/*
 * Delegate signature for handlers taking a sender and AddressGetEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void AddressGetEventHandler(object sender, AddressGetEventArgs e);
}
