/*
 * Delegate signature for handlers taking a sender and ScanResponseEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.GAP
{
    public delegate void ScanResponseEventHandler(object sender, ScanResponseEventArgs e);
}
