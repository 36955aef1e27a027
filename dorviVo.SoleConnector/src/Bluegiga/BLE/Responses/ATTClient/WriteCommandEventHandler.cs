/*
 * Delegate signature for handlers taking a sender and WriteCommandEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void WriteCommandEventHandler(object sender, WriteCommandEventArgs e);
}
