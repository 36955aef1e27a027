/*
 * Delegate signature for handlers taking a sender and FlashSetAddressEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.DFU
{
    public delegate void FlashSetAddressEventHandler(object sender, FlashSetAddressEventArgs e);
}
