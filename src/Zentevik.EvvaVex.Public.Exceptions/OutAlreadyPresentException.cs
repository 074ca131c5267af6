/*
 * Exception type with two constructors: message only, or message plus the inner exception that
 * caused it.
 */
using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
    public class OutAlreadyPresentException : Exception
    {
        public OutAlreadyPresentException(string message) : base(message)
        {
        }

        public OutAlreadyPresentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
