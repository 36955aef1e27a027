/*
 * Delegate signature for handlers taking a sender and GetRssiEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public delegate void GetRssiEventHandler(object sender, GetRssiEventArgs e);
}
