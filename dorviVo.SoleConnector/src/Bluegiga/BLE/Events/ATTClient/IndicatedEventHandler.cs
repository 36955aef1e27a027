/*
 * Delegate signature for handlers taking a sender and IndicatedEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient
{
    public delegate void IndicatedEventHandler(object sender, IndicatedEventArgs e);
}
