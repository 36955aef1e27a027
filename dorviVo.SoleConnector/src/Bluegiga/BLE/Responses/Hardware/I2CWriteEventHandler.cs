/*
 * Delegate signature for handlers taking a sender and I2CWriteEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Hardware
{
    public delegate void I2CWriteEventHandler(object sender, I2CWriteEventArgs e);
}
