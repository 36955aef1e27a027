/*
 * Delegate signature for handlers taking a sender and FindInformationEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void FindInformationEventHandler(object sender, FindInformationEventArgs e);
}
