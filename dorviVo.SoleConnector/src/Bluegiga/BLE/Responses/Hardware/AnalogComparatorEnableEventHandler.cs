/*
 * Delegate signature for handlers taking a sender and AnalogComparatorEnableEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void AnalogComparatorEnableEventHandler(object sender, AnalogComparatorEnableEventArgs e);
}
