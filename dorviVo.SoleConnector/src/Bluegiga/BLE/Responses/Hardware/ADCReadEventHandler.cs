/*
 * Delegate signature for handlers taking a sender and ADCReadEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void ADCReadEventHandler(object sender, ADCReadEventArgs e);
}
