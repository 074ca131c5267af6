/*
 * Version mismatch exception; its only constructor needs a message and an inner exception.
 */
using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
    public class WrongVersionException : Exception
    {
        public WrongVersionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
