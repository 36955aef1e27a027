/*
 * Delegate signature for handlers taking a sender and PSDumpEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Flash
{
    public delegate void PSDumpEventHandler(object sender, PSDumpEventArgs e);
}
