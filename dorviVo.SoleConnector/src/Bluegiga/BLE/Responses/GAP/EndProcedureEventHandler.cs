/*
 * Delegate signature for handlers taking a sender and EndProcedureEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.GAP
{
    public delegate void EndProcedureEventHandler(object sender, EndProcedureEventArgs e);
}
