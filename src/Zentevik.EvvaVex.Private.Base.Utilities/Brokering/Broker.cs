using System;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Brokering
{
    /// <summary>
    /// Creates objects by class name.
    /// </summary>
    public class Broker
    {
        private static readonly Dictionary<string, Broker> brokers = new Dictionary<string, Broker>();

        private Broker()
        {
        }

        /// <summary>
        /// The broker of that name.
        /// </summary>
        public static Broker GetBroker(string name)
        {
            lock (brokers)
            {
                Broker broker;
                if (!brokers.TryGetValue(name, out broker))
                {
                    broker = new Broker();
                    brokers[name] = broker;
                }
                return broker;
            }
        }

        /// <summary>
        /// Creates the class named with its parameterless constructor.
        /// </summary>
        /// <exception cref="BrokerObjectCreationException">the class is unknown or its constructor throws</exception>
        public object CreateInstance(string classId)
        {
            Type type = AssemblyUtil.GetType(classId);
            if (type == null)
            {
                throw new BrokerObjectCreationException("Unknown class " + classId);
            }

            try
            {
                return Activator.CreateInstance(type);
            }
            catch (Exception exception)
            {
                throw new BrokerObjectCreationException("Failed to create " + classId, exception);
            }
        }
    }
}
