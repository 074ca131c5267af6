/*
 * Exception type that carries a message and, through its second constructor, the underlying cause
 * as inner exception.
 */
using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
    public class InProtectedException : Exception
    {
        public InProtectedException(string message) : base(message)
        {
        }

        public InProtectedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
