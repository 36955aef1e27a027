/*
 * Delegate signature for handlers taking a sender and SMPDataEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.SM
{
    public delegate void SMPDataEventHandler(object sender, SMPDataEventArgs e);
}
