/*
 * Delegate signature for handlers taking a sender and ReadByHandleEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void ReadByHandleEventHandler(object sender, ReadByHandleEventArgs e);
}
