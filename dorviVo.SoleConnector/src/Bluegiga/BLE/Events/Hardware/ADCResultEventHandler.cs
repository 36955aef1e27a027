/*
 * Delegate signature for handlers taking a sender and ADCResultEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Hardware
{
    public delegate void ADCResultEventHandler(object sender, ADCResultEventArgs e);
}
