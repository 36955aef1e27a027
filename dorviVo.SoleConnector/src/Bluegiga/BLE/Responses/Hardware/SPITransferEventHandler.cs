/*
 * Delegate signature for handlers taking a sender and SPITransferEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void SPITransferEventHandler(object sender, SPITransferEventArgs e);
}
