/*
 * Delegate signature for handlers taking a sender and PSSaveEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public delegate void PSSaveEventHandler(object sender, PSSaveEventArgs e);
}
