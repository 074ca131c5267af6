/*
 * Exception signalling no connection; it takes a message and may wrap the exception that triggered
 * it.
 */
using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
    public class NoConnectionException : Exception
    {
        public NoConnectionException(string message) : base(message)
        {
        }

        public NoConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
