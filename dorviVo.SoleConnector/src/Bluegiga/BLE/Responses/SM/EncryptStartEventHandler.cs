/*
 * Delegate signature for handlers taking a sender and EncryptStartEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM
{
    public delegate void EncryptStartEventHandler(object sender, EncryptStartEventArgs e);
}
