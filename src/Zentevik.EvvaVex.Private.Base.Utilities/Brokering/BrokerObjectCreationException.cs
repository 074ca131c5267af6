using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Brokering
{
    /// <summary>
    /// Thrown when the broker cannot create an object.
    /// </summary>
    public class BrokerObjectCreationException : Exception
    {
        public BrokerObjectCreationException(string message) : base(message)
        {
        }

        public BrokerObjectCreationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
