/*
 * Delegate signature for handlers taking a sender and AnalogComparatorConfigIrqEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void AnalogComparatorConfigIrqEventHandler(object sender, AnalogComparatorConfigIrqEventArgs e);
}
