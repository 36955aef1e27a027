/*
 * Delegate signature for handlers taking a sender and SetRxgainEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void SetRxgainEventHandler(object sender, SetRxgainEventArgs e);
}
