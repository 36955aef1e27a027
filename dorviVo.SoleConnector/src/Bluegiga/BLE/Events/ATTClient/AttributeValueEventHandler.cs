/*
 * Delegate signature for handlers taking a sender and AttributeValueEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient
{
    public delegate void AttributeValueEventHandler(object sender, AttributeValueEventArgs e);
}
