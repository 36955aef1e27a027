/*
 * Delegate signature for handlers taking a sender and UpdateEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public delegate void UpdateEventHandler(object sender, UpdateEventArgs e);
}
