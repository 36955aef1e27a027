/*
 * Delegate signature for handlers taking a sender and PHYResetEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Test
{
    public delegate void PHYResetEventHandler(object sender, PHYResetEventArgs e);
}
