/*
 * Relays native service status callbacks to one managed ServiceStatusEventHandler. The callback
 * accepts only IPMSServiceStatusGuid and wraps the pointer through PureDotnetWrapperFactory with
 * the type hint CPMSService. It then casts the wrapper to IServiceStatus and passes the status
 * integer through unchanged. Exceptions, including an id mismatch, are converted by
 * ComUtils.ParseException, logged on exit and rethrown.
 */
namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters;
    using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Service;
    using System;
    using System.Text;

    /// <summary>
    /// ServiceStatusComToDotnetListener class.
    /// </summary>
    public class ServiceStatusComToDotnetListener :
        ConnectionPointSinkSubscriber,
        IPMSServiceStatusNotify
    {
        /// <summary>
        /// serviceStatusEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Job.Service.ServiceStatusEventHandler serviceStatusEventDelegate = null;

        /// <summary>
        /// Initializes a new instance of the ServiceStatusComToDotnetListener class.
        /// </summary>
        /// <param name="aComObject">aComObject.</param>
        /// <param name="theRiid">theRiid.</param>
        public ServiceStatusComToDotnetListener(object aComObject, Guid theRiid)
            : base(aComObject, theRiid)
        {
        }

        /// <summary>
        /// Gets or sets the Service Status Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Job.Service.ServiceStatusEventHandler ServiceStatusEventDelegate
        {
            get
            {
                return serviceStatusEventDelegate;
            }

            set
            {
                serviceStatusEventDelegate = value;
            }
        }

        /// <summary>
        /// CanUnadvise.
        /// </summary>
        /// <returns>Returns true if all event handlers are null else
        /// false.</returns>
        public override bool CanUnadvise()
        {
            bool retVal = false;

            // True only when no handler is attached, since this is the only handler slot.
            if (null == serviceStatusEventDelegate)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// OnServiceStatusChanged.
        /// </summary>
        /// <param name="riid">as Guid.</param>
        /// <param name="pIServiceStatusPtr">as IntPtr.</param>
        /// <param name="status">as int.</param>
        public virtual void onServiceStatusChanged(
            ref Guid riid, IntPtr pIServiceStatusPtr, int status)
        {
            Exception raisedException = null;

            // Read once so that LogEntry and LogExit follow the same setting.
            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSServiceStatusNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSServiceStatusNotify.onServiceStatusChanged");
                }

                // Any other id goes to the else branch, which throws an ArgumentException that the
                // catch below converts.
                if (riid.Equals(ComUtils.IPMSServiceStatusGuid))
                {
                    // Wrapping happens before the lock and before the handler check, so a wrapper
                    // is made even when nothing will receive it.
                    object lServiceStatusObj =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                        pIServiceStatusPtr, "CPMSService");
                    // The handler is invoked while the lock is held, so other code locking
                    // listenerLockObject waits until it returns.
                    lock (listenerLockObject)
                    {
                        if (null == serviceStatusEventDelegate)
                        {
                            // Leaving here still runs finally, so the exit is logged with a null
                            // exception and nothing is rethrown.
                            return;
                        }
                        else
                        {
                            // status stays a raw int here, unlike the performer listener, which
                            // casts its status to an enum. The cast to IServiceStatus throws
                            // InvalidCastException if the wrapper does not implement it, and that
                            // exception goes through the catch.
                            this.serviceStatusEventDelegate(
                                (Zentevik.EvvaVex.Public.Interfaces.Job.Service.IServiceStatus)lServiceStatusObj, status);
                        }
                    }
                }
                else
                {
                    // this will never come when Listener is registered properly
                    // though handling if occur at runtime
                    StringBuilder lExceptionMessage = new StringBuilder();
                    lExceptionMessage.Append(
                    "iid's doesn't match in ");
                    lExceptionMessage.Append(
                    "ServiceStatusComToDotnetListener:");
                    lExceptionMessage.Append(
                    " onServiceStatusChanged() method");
                    throw new
                    ArgumentException(lExceptionMessage.ToString());
                }
            }
            catch (Exception e)
            {
                // Kept instead of rethrown so the finally block can log it first.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSServiceStatusNotify.onServiceStatusChanged",
                    raisedException);
                }
            }

            if (raisedException != null)
            {
                // Thrown after the exit log, so the caller receives whatever ParseException
                // returned.
                throw raisedException;
            }
        }
    }
}
