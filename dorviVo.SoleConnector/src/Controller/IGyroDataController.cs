/*
 * Adds a gyro-typed delegate getter to the generic data controller.
 */
using DrariDex;

namespace dorviVo.SoleConnector.Controller
{
    public interface IGyroDataController : IDataController
    {
        GyroDataReceivedDelegate GetGyroDataReceivedDelegate();
    }
}
