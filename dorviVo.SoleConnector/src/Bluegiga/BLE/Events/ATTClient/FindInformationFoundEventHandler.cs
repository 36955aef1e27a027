/*
 * Delegate signature for handlers taking a sender and FindInformationFoundEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient
{
    public delegate void FindInformationFoundEventHandler(object sender, FindInformationFoundEventArgs e);
}
