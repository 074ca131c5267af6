/*
 * Exception class with constructors taking a message, alone or with the exception that caused it.
 */
using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
    public class InConstraintException : Exception
    {
        public InConstraintException(string message) : base(message)
        {
        }

        public InConstraintException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
