/*
 * Delegate signature for handlers taking a sender and SetSoftTimerEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void SetSoftTimerEventHandler(object sender, SetSoftTimerEventArgs e);
}
