/*
 * Delegate signature for handlers taking a sender and PHYEndEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Test
{
    public delegate void PHYEndEventHandler(object sender, PHYEndEventArgs e);
}
