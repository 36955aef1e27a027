/*
 * Delegate signature for handlers taking a sender and ReadDataEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public delegate void ReadDataEventHandler(object sender, ReadDataEventArgs e);
}
