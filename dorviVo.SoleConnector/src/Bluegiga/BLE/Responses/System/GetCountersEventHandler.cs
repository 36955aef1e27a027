/*
 * Delegate signature for handlers taking a sender and GetCountersEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.System
{
    public delegate void GetCountersEventHandler(object sender, GetCountersEventArgs e);
}
