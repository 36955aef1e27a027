/*
 * Delegate signature for handlers taking a sender and ReadLongEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void ReadLongEventHandler(object sender, ReadLongEventArgs e);
}
