/*
 * Delegate signature for handlers taking a sender and AesSetkeyEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void AesSetkeyEventHandler(object sender, AesSetkeyEventArgs e);
}
