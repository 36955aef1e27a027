/*
 * Delegate signature for handlers taking a sender and ReadEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Attributes
{
    public delegate void ReadEventHandler(object sender, ReadEventArgs e);
}
