/*
 * Delegate signature for handlers taking a sender and PHYTXEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Test
{
    public delegate void PHYTXEventHandler(object sender, PHYTXEventArgs e);
}
