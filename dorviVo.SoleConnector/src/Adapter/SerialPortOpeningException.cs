/*
 * Exception with no message or payload, so only its type tells it apart.
 */
using System;

namespace dorviVo.SoleConnector.Adapter
{
    public class SerialPortOpeningException : Exception
    {
        public SerialPortOpeningException()
        {
        }
    }
}
