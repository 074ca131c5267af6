/*
 * Failure exception that can be built empty or with a message and inner exception.
 */
using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
    public class FailException : Exception
    {
        public FailException()
        {
        }

        public FailException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
