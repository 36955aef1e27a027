/*
 * Delegate signature for handlers taking a sender and AnalogComparatorReadEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void AnalogComparatorReadEventHandler(object sender, AnalogComparatorReadEventArgs e);
}
