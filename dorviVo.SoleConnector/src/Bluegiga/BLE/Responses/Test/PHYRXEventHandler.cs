/*
 * Delegate signature for handlers taking a sender and PHYRXEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Test
{
    public delegate void PHYRXEventHandler(object sender, PHYRXEventArgs e);
}
