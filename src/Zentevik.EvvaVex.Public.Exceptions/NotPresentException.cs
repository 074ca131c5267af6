/*
 * Exception for something not present; its constructors take a message and an optional inner
 * exception.
 */
using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
    public class NotPresentException : Exception
    {
        public NotPresentException(string message) : base(message)
        {
        }

        public NotPresentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
