/*
 * Delegate signature for handlers taking a sender and ReadMultipleResponseEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient
{
    public delegate void ReadMultipleResponseEventHandler(object sender, ReadMultipleResponseEventArgs e);
}
