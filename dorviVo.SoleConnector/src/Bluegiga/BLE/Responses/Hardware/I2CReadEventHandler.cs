/*
 * Delegate signature for handlers taking a sender and I2CReadEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void I2CReadEventHandler(object sender, I2CReadEventArgs e);
}
