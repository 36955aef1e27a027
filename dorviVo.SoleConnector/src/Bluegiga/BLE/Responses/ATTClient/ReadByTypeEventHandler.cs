/*
 * Delegate signature for handlers taking a sender and ReadByTypeEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void ReadByTypeEventHandler(object sender, ReadByTypeEventArgs e);
}
