/*
 * Wraps one inner object, set either directly or by having the "DEFAULT" broker create it from a
 * class id. The first assignment made while the field is null stores the object and registers this
 * wrapper with ComWrapperFactory. Any later assignment is logged and ignored, so the getter keeps
 * returning the first object.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
    public abstract class ComBaseWrapper : IComWrapper
    {
        private static Broker defaultBroker = Broker.GetBroker("DEFAULT");
        /// <summary>
        /// Stays null until set through PureDotnetObject. Assigning null leaves it open to be set
        /// again later.
        /// </summary>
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
                if(pureInnerObject == null)
                {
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

        /// <summary>
        /// Returns the argument cast to IDecorator even when the assignment was ignored, so the
        /// result can differ from the object the wrapper holds.
        /// </summary>
        public virtual IDecorator SetDecoratedObject(object functionalObject)
        {
            PureDotnetObject = functionalObject;    
            return functionalObject as IDecorator;
        }

        /// <summary>
        /// A broker creation failure is rethrown as FailException naming the class id. The result
        /// is read back from the property, so if an object was already set, the new instance is
        /// dropped and the old one is returned.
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
