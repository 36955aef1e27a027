/*
 * Delegate signature for handlers taking a sender and FlashUploadFinishEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.DFU
{
    public delegate void FlashUploadFinishEventHandler(object sender, FlashUploadFinishEventArgs e);
}
