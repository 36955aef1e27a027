/*
 * Delegate signature for handlers taking a sender and SPIConfigEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void SPIConfigEventHandler(object sender, SPIConfigEventArgs e);
}
