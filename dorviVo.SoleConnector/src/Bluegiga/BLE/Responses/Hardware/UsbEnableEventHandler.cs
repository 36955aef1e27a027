/*
 * Delegate signature for handlers taking a sender and UsbEnableEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void UsbEnableEventHandler(object sender, UsbEnableEventArgs e);
}
