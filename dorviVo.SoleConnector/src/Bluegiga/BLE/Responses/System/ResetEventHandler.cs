/*
 * Delegate signature for handlers taking a sender and System ResetEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void ResetEventHandler(object sender, ResetEventArgs e);
}
