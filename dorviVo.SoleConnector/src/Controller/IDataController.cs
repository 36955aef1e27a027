/*
 * Contract for passing received data strings to a settable callback that takes a bool, a long and
 * an int array.
 */
using System;

namespace dorviVo.SoleConnector.Controller
{
    public interface IDataController
    {
        Action<bool, long, int[]> GetDataReceivedDelegate();

        void DelegatedDataReceived(string data);

        void SetDataCallback(Action<bool, long, int[]> dataCallback);
    }
}
