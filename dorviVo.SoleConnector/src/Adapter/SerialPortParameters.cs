/*
 * Value type holding the port settings that every recreated serial port is configured from.
 */
using System.IO.Ports;

namespace dorviVo.SoleConnector.Adapter
{
    internal struct SerialPortParameters
    {
        public string PortName;
        public int BaudRate;
        public int DataBits;
        public Parity Parity;
        public StopBits StopBits;
        public int WriteBufferSize;
        public int WriteTimeout;
    }
}
