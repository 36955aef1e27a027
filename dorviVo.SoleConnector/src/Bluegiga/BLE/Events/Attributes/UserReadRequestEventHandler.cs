/*
 * Delegate signature for handlers taking a sender and UserReadRequestEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Attributes
{
    public delegate void UserReadRequestEventHandler(object sender, UserReadRequestEventArgs e);
}
