/*
 * Delegate signature for handlers taking a sender and ReadByGroupTypeEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void ReadByGroupTypeEventHandler(object sender, ReadByGroupTypeEventArgs e);
}
