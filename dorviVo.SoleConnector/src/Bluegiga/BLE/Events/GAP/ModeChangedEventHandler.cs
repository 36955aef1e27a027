/*
 * Delegate signature for handlers taking a sender and ModeChangedEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.GAP
{
    public delegate void ModeChangedEventHandler(object sender, ModeChangedEventArgs e);
}
