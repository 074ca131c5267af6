/*
 * Forwards controller-change notifications from a COM event source to one .NET handler.
 * SetFSPController stores the object reported as the sender, and must be called before events
 * arrive if handlers should get a non-null controller. Each callback wraps the event data pointer
 * as a data-object wrapper, then calls the handler under the shared listener lock. Logging,
 * conversion and rethrowing of exceptions follow the same pattern as the other listeners.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.FSF;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    public class FSPControllerComToDotnetListener : ConnectionPointSinkSubscriber,
        IPMSFSPControllerNotify
    {
         private FSPControllerEventHandler fspControllerEventDelegate;
         /// <summary>
         /// Stored as a plain object; it is cast to IFSPController with "as" at each event, so an
         /// unset or non-matching value reaches the handler as null.
         /// </summary>
         private Object fspController;

        public FSPControllerComToDotnetListener(Object aComObject,
            Guid theRiid) : base(aComObject, theRiid) { }

        /// <summary>
        /// Replaces any previously stored controller; later events use the new value.
        /// </summary>
        public void SetFSPController(Object FSPControllerRef)
        {
            fspController = FSPControllerRef;
        }

        public FSPControllerEventHandler FSPControllerEventDelegate
        {
            get { return fspControllerEventDelegate; }
            set { fspControllerEventDelegate = value; }
        }

        /// <summary>
        /// True only when the single handler is null.
        /// </summary>
        public override bool CanUnadvise()
        {
            bool canUnadvise = false;
            if (FSPControllerEventDelegate == null)
            {
                canUnadvise = true;
            }
            return canUnadvise;
        }

        /// <summary>
        /// Any exception, including an InvalidCastException from a wrapper that is not a data
        /// object, is converted by ComUtils.ParseException. It is logged on exit and then rethrown.
        /// </summary>
        public virtual void OnFSPControllerChanged(IntPtr pEventData)
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSFSPControllerNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSFSPControllerNotify.OnFSPControllerChanged");
                }

                // Wrapping happens before the lock and whether or not a handler is set.
                Object dataObjectObject = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pEventData,
                    "CPMSDataObject");

                lock(listenerLockObject)
                {
                    // The handler is called while holding the lock, serializing it with other
                    // deliveries that use the same lock.
                    if (FSPControllerEventDelegate != null)
                        FSPControllerEventDelegate(fspController as IFSPController,
                           (Public.Interfaces.DataAccess.DataObject.IDataObject)dataObjectObject);
                }

            }
            catch (Exception ex)
            {
                mipException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name,
                     "IPMSFSPControllerNotify.OnFSPControllerChanged", mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }
    }
}
