/*
 * Delegate signature for handlers taking a sender and WriteEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Attributes
{
    public delegate void WriteEventHandler(object sender, WriteEventArgs e);
}
