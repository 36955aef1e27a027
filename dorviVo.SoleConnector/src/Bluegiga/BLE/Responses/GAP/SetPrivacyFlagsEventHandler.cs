/*
 * Delegate signature for handlers taking a sender and SetPrivacyFlagsEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void SetPrivacyFlagsEventHandler(object sender, SetPrivacyFlagsEventArgs e);
}
