/*
 * Delegate signature for handlers taking a sender and UserWriteResponseEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Attributes
{
    public delegate void UserWriteResponseEventHandler(object sender, UserWriteResponseEventArgs e);
}
