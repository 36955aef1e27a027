/*
 * Delegate signature for handlers taking a sender and UserReadResponseEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Attributes
{
    public delegate void UserReadResponseEventHandler(object sender, UserReadResponseEventArgs e);
}
