/*
 * Delegate signature for handlers taking a sender and FeatureIndEventArgs.
 */
namespace dorviVo.SoleConnector.Bluegiga.BLE.Events.Connection
{
    public delegate void FeatureIndEventHandler(object sender, FeatureIndEventArgs e);
}
