/*
 * Delegate signature for handlers taking a sender and GetStatusEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public delegate void GetStatusEventHandler(object sender, GetStatusEventArgs e);
}
