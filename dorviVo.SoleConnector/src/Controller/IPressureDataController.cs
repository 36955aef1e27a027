/*
 * Adds a pressure-typed delegate getter to the generic data controller.
 */
using DrariDex;

namespace dorviVo.SoleConnector.Controller
{
    public interface IPressureDataController : IDataController
    {
        PressureDataReceivedDelegate GetPressureDataReceivedDelegate();
    }
}
