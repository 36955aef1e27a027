/*
 * Delegate signature for handlers taking a sender and DeleteBondingEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM
{
    public delegate void DeleteBondingEventHandler(object sender, DeleteBondingEventArgs e);
}
