/*
 * Delegate signature for handlers taking a sender and SetBondableModeEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.SM
{
    public delegate void SetBondableModeEventHandler(object sender, SetBondableModeEventArgs e);
}
