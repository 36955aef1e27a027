/*
 * Delegate signature for handlers taking a sender and AttributeWriteEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.ATTClient
{
    public delegate void AttributeWriteEventHandler(object sender, AttributeWriteEventArgs e);
}
