/*
 * Delegate signature for handlers taking a sender and ValueEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Attributes
{
    public delegate void ValueEventHandler(object sender, ValueEventArgs e);
}
