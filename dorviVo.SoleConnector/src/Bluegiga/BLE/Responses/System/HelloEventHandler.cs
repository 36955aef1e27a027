/*
 * Delegate signature for handlers taking a sender and HelloEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void HelloEventHandler(object sender, HelloEventArgs e);
}
