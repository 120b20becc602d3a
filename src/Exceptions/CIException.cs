using System;

namespace TOSCAContinuousIntegration.TOSCACIExecution.Exceptions
{
    /// <summary>
    /// A failure of a CI execution that is reported to the caller.
    /// </summary>
    public class CIException : Exception
    {
        public CIException(string message) : base(message)
        {
        }

        public CIException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
