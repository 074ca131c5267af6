/*
 * Exception for lacking resources, built from a message alone or from a message and an inner
 * exception.
 */
using System;

namespace Zentevik.EvvaVex.Public.Exceptions
{
    public class NotEnoughResourcesException : Exception
    {
        public NotEnoughResourcesException(string message) : base(message)
        {
        }

        public NotEnoughResourcesException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
