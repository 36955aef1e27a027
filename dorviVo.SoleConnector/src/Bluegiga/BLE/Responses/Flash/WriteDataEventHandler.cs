/*
 * Delegate signature for handlers taking a sender and WriteDataEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public delegate void WriteDataEventHandler(object sender, WriteDataEventArgs e);
}
