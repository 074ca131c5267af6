/*
 * Pairs a proxy attribute that keeps one instance per type with a wrapper base that has the same
 * set-once inner object behaviour as ComBaseWrapper. The attribute's factory creates an instance
 * on the first request for a type, stores it in a static map under a lock and hands out that same
 * object afterwards. The wrapper derives from ContextBoundObject, which is the kind of class a
 * ProxyAttribute can apply to. Its inner object is set once, either directly or through the
 * "DEFAULT" broker, and is registered with ComWrapperFactory.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Proxies;
using System.Security.Permissions;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
    /// <summary>
    /// Marks the class specified as a potential singleton. If the class has been instantiated
    /// once before, its cached singleton instance is returned; otherwise, a new instance is
    /// instantiated and cached.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [SecurityPermissionAttribute(SecurityAction.Demand, Infrastructure = true)]
    public sealed class
    CPMSSingletonProxyAttribute : ProxyAttribute, ICustomFactory
    {
        /// <summary>
        /// Keyed by type and shared by every use of the attribute. Entries are never removed, so a
        /// cached instance lives as long as the application domain.
        /// </summary>
        private static Dictionary<Type, MarshalByRefObject> singletonInstances
            = new Dictionary<Type, MarshalByRefObject>();

        #region ICustomFactory Members

        MarshalByRefObject
        ICustomFactory.CreateInstance(Type serverType)
        {
            MarshalByRefObject roSingleton = null;

            // Locking the map makes the lookup and the insert one step, so two threads asking for
            // the same type at once get one instance.
            lock (singletonInstances)
            {
                if (false == singletonInstances.TryGetValue(serverType, out roSingleton))
                {
                    // When the created object is not a MarshalByRefObject, the cast yields null.
                    // That null is cached and returned for the type from then on.
                    roSingleton = Activator.CreateInstance(serverType) as MarshalByRefObject;

                    singletonInstances[serverType] = roSingleton;
                }
            }

            return roSingleton;
        }
        #endregion
    }

    /// <summary>
    /// Base wrapper class for wrapping ComSingleton decorated classes
    /// </summary>
    public abstract class ComSingletonBaseWrapper : ContextBoundObject, IComWrapper
    {
        private static Broker defaultBroker = Broker.GetBroker("DEFAULT");
        protected object pureInnerObject;

        #region IComWrapper Members
        public virtual object PureDotnetObject
        {
            get
            {
                return pureInnerObject;
            }
            set
            {
                // Cannot associate an inner COM object with more than 1 wrapper (doesn't make sense)...
                // so once set - ignore subsequent set calls
                if (pureInnerObject == null)
                {
                    // Only the first assignment made while the field is null is stored and cached.
                    // Assigning null keeps the field open for a later value.
                    pureInnerObject = value;
                    ComWrapperFactory.CacheWrapperObject(pureInnerObject, this);
                }
                else
                {
                    Log.LogInfo(LogEvent.COMWRAPPERFACTORY, "Illegal to re-associate COM wrapper with another pure object.  Assignment call is ignored.");
                }
            }
        }

        #endregion

        #region IDecorator Members
        public virtual object GetDecoratedObject()
        {
            return PureDotnetObject;
        }

        public virtual IDecorator SetDecoratedObject(object functionalObject)
        {
            PureDotnetObject = functionalObject;
            return functionalObject as IDecorator;
        }

        /// <summary>
        /// A broker failure becomes a FailException. If an object was already set, the newly
        /// created one is discarded and the existing one is returned.
        /// </summary>
        public virtual IDecorator SetDecoratedClassIdentifier(string functionalClassId)
        {
            try
            {
                PureDotnetObject = defaultBroker.CreateInstance(functionalClassId);
            }
            catch (BrokerObjectCreationException brokerCreationException)
            {
                throw new FailException("Failed to create object for class id " + functionalClassId, brokerCreationException);
            }
            return PureDotnetObject as IDecorator;
        }
        #endregion

    }
}
