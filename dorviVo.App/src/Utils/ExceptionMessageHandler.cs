using System;
using dorviVo.App.Properties;
using dorviVo.SoleConnector.Adapter;
using OpenCvSharp;

namespace dorviVo.App.Utils
{
    /// <summary>
    /// Converts Exceptions to user readable messages.
    /// </summary>
    public static class ExceptionMessageHandler
    {
        public static string GetMessageForException(Exception exception)
        {
            switch (exception)
            {
                case SerialPortOpeningException _:
                    return Resources.SerialPort_Error;
                // OpenCvSharp.OpenCVException means the error occurred inside native code. The internal exceptions are not wrapped in C#, so the message is not user readable anyway.
                case OpenCVException _:
                    return Resources.Camera_not_found_warning;
                default:
                    return exception.Message;
            }
        }
    }
}
