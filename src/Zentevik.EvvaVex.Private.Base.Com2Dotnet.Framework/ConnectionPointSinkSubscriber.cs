/*
 * Subscribes this instance as an event sink on a COM object's connection point for one interface
 * id when constructed, and cancels that subscription later through Unadvise. The cookie returned
 * by Advise is the only state linking the two steps, and -1 means not subscribed, so Unadvise does
 * nothing until an Advise has succeeded.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
    public abstract class ConnectionPointSinkSubscriber
    {
        /// <summary>
        /// Kept as a field because FindConnectionPoint takes it by ref and Unadvise must look up
        /// the same connection point again.
        /// </summary>
        internal Guid riid;

        // COM object the event handler is Advised to
        private Object comExternObject;

        //The lock object for exclusive attribute
        protected Object listenerLockObject;

        // abstract methods
        abstract public bool CanUnadvise();

        // event sink members
        protected internal int cpcCookie = -1;

        public ConnectionPointSinkSubscriber(Object aComObject, Guid theRiid)
        {
            try
            {
                listenerLockObject = new Object();

                comExternObject = aComObject;
                riid = theRiid;

                // If the object is not a connection point container, or no connection point
                // matches, nothing is advised and cpcCookie stays -1.
                IConnectionPointContainer connectionPointContainer = comExternObject as IConnectionPointContainer;

                if (connectionPointContainer != null)
                {
                    IConnectionPoint connPoint = null;

                    connectionPointContainer.FindConnectionPoint(ref riid, out connPoint);
                    if (connPoint != null)
                    {
                        connPoint.Advise(this, out cpcCookie);
                    }
                }
            }
            catch (Exception e)
            {
                 // Errors are logged and swallowed here, so construction always completes,
                 // possibly without a subscription.
                 Log.LogStackTrace(LogEvent.UNKNOWN,e);
            }
        }

        #region Methods
        /// <summary>
        /// Unadvise the com object connection
        /// </summary>
        public virtual void Unadvise()
        {
            try
            {
                if (cpcCookie != -1)
                {
                    IConnectionPointContainer connectionPointContainer = comExternObject as IConnectionPointContainer;
                    if (connectionPointContainer != null)
                    {
                        IConnectionPoint connPoint = null;

                        connectionPointContainer.FindConnectionPoint(ref riid, out connPoint);
                        if (connPoint != null)
                        {
                            connPoint.Unadvise(cpcCookie);
                            // Reset after a successful Unadvise so that a repeated call is a
                            // no-op.
                            cpcCookie = -1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                 Log.LogStackTrace(LogEvent.UNKNOWN,e);
                // Unlike the constructor, the error is rethrown after logging, and the cookie is
                // kept, so the call can be retried.
                throw;
            }
        }
        #endregion
    }
}
