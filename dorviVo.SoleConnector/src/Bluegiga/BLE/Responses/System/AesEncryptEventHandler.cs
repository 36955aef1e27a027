/*
 * Delegate signature for handlers taking a sender and AesEncryptEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void AesEncryptEventHandler(object sender, AesEncryptEventArgs e);
}
