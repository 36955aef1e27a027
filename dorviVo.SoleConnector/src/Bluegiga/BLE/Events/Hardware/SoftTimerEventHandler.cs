/*
 * Delegate signature for handlers taking a sender and SoftTimerEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Hardware
{
    public delegate void SoftTimerEventHandler(object sender, SoftTimerEventArgs e);
}
