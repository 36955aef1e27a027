/*
 * Delegate signature for handlers taking a sender and IOPortStatusEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Hardware
{
    public delegate void IOPortStatusEventHandler(object sender, IOPortStatusEventArgs e);
}
