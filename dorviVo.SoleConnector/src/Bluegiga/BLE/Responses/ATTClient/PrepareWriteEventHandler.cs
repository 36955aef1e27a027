/*
 * Delegate signature for handlers taking a sender and PrepareWriteEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void PrepareWriteEventHandler(object sender, PrepareWriteEventArgs e);
}
