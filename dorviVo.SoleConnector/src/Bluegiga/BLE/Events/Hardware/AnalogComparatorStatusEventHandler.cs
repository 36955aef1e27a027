/*
 * Delegate signature for handlers taking a sender and AnalogComparatorStatusEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Hardware
{
    public delegate void AnalogComparatorStatusEventHandler(object sender, AnalogComparatorStatusEventArgs e);
}
