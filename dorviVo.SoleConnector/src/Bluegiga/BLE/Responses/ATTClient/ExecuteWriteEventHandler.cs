/*
 * Delegate signature for handlers taking a sender and ExecuteWriteEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void ExecuteWriteEventHandler(object sender, ExecuteWriteEventArgs e);
}
