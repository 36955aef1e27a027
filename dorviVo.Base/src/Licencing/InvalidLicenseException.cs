using System;

namespace dorviVo.Base.Licencing
{
    /// <summary>
    /// Thrown when a licence file cannot be decoded or its signature does not verify.
    /// </summary>
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException()
        {
        }

        public InvalidLicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
