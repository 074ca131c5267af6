/*
 * Cancellation exception whose only constructor takes a message and an inner exception.
 */
using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
    public class CancelledException : Exception
    {
        public CancelledException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
