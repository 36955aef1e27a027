/*
 * Delegate signature for handlers taking a sender and TimerComparatorEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void TimerComparatorEventHandler(object sender, TimerComparatorEventArgs e);
}
