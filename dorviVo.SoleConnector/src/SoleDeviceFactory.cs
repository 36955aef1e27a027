/*
 * Turns a JSON string into an ISoleDevice by passing it straight to BleSoleDevice.FromJsonString.
 */
using dorviVo.Base.SoleConnector;
using dorviVo.Ble;

namespace dorviVo.SoleConnector
{
    public static class SoleDeviceFactory
    {
        public static ISoleDevice FromJsonString(string json)
        {
            return BleSoleDevice.FromJsonString(json);
        }
    }
}
