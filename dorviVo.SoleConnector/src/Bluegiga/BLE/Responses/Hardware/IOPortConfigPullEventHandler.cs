/*
 * Delegate signature for handlers taking a sender and IOPortConfigPullEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void IOPortConfigPullEventHandler(object sender, IOPortConfigPullEventArgs e);
}
