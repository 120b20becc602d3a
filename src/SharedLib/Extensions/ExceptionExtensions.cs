using System;
using System.Collections.Generic;

namespace TOSCAContinuousIntegration.TOSCACISharedLib.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception followed by those of its inner exceptions.
        /// </summary>
        public static string GetCompleteMessage(this Exception exception)
        {
            var messages = new List<string>();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                messages.Add(current.Message);
            }
            return string.Join(Environment.NewLine, messages);
        }
    }
}
