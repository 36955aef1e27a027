/*
 * Delegate signature for handlers taking a sender and NoLicenseKeyEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.System
{
    public delegate void NoLicenseKeyEventHandler(object sender, NoLicenseKeyEventArgs e);
}
