/*
 * Delegate signature for handlers taking a sender and FlashUploadEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.DFU
{
    public delegate void FlashUploadEventHandler(object sender, FlashUploadEventArgs e);
}
