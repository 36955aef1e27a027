/*
 * Delegate signature for handlers taking a sender and ReadTypeEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Attributes
{
    public delegate void ReadTypeEventHandler(object sender, ReadTypeEventArgs e);
}
