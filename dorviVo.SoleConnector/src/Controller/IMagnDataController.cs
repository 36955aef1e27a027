/*
 * Adds a magnetometer-typed delegate getter to the generic data controller.
 */
using DrariDex;

namespace dorviVo.SoleConnector.Controller
{
    public interface IMagnDataController : IDataController
    {
        MagnDataReceivedDelegate GetMagnDataReceivedDelegate();
    }
}
