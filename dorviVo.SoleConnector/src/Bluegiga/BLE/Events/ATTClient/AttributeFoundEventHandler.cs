/*
 * Delegate signature for handlers taking a sender and AttributeFoundEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient
{
    public delegate void AttributeFoundEventHandler(object sender, AttributeFoundEventArgs e);
}
