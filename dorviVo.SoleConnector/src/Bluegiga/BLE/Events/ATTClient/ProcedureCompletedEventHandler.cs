/*
 * Delegate signature for handlers taking a sender and ProcedureCompletedEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.ATTClient
{
    public delegate void ProcedureCompletedEventHandler(object sender, ProcedureCompletedEventArgs e);
}
