/*
 * Delegate signature for handlers taking a sender and FindByTypeValueEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void FindByTypeValueEventHandler(object sender, FindByTypeValueEventArgs e);
}
