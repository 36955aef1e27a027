/*
 * Extends IDataController with a getter that hands out the AccelDataReceivedDelegate callback.
 */
using Newtonsoft.Json;
using DrariDex;

namespace dorviVo.SoleConnector.Controller
{
    public interface IAcceleratorDataController : IDataController
    {
        AccelDataReceivedDelegate GetAccelDataReceivedDelegate();
    }
}
