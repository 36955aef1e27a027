/*
 * Delegate signature for handlers taking a sender and FeaturesGetEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Responses.Connection
{
    public delegate void FeaturesGetEventHandler(object sender, FeaturesGetEventArgs e);
}
