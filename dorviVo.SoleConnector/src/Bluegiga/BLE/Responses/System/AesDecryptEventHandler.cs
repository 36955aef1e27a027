/*
 * Delegate signature for handlers taking a sender and AesDecryptEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void AesDecryptEventHandler(object sender, AesDecryptEventArgs e);
}
