/*
 * Delegate signature for handlers taking a sender and ErasePageEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public delegate void ErasePageEventHandler(object sender, ErasePageEventArgs e);
}
