/*
 * Delegate signature for handlers taking a sender and ScriptFailureEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.System
{
    public delegate void ScriptFailureEventHandler(object sender, ScriptFailureEventArgs e);
}
