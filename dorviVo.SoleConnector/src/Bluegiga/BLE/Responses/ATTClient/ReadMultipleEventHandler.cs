/*
 * Delegate signature for handlers taking a sender and ReadMultipleEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void ReadMultipleEventHandler(object sender, ReadMultipleEventArgs e);
}
