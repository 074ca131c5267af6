/*
 * Forwards repository-wide created, updated and deleted notifications from a COM event source to
 * .NET handlers. Each callback receives a count and an array of object ids. It logs entry and exit
 * when logging is enabled for the interface, and gives the array to Notify with a private event
 * code. Notify calls the matching handler under the shared listener lock. Any exception is
 * converted by ComUtils.ParseException, logged on exit and rethrown to the caller.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.Repository;
using System.Runtime.InteropServices;


namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    public class DataRepositoryComToDotnetListener : ConnectionPointSinkSubscriber, IPMSDataRepositoryNotify
    {
        /// <summary>
        /// Private routing codes for Notify; here updated is 1 and deleted is 2, unlike the
        /// ordering used by other listeners.
        /// </summary>
        private const int DATA_CREATED = 0;
        private const int DATA_UPDATED = 1;
        private const int DATA_DELETED = 2;

        /// <summary>
        /// Each may be null, and then that kind of notification is dropped.
        /// </summary>
        private DataRepositoryEventHandler dataRepositoryDataCreatedEventDelegate;
        private DataRepositoryEventHandler dataRepositoryDataUpdatedEventDelegate;
        private DataRepositoryEventHandler dataRepositoryDataDeletedEventDelegate;

        /// <summary>
        /// The COM object and interface id go unchanged to the base subscriber.
        /// </summary>
        public DataRepositoryComToDotnetListener(Object aComObject, Guid theRiid) : base(aComObject, theRiid) { }

        public DataRepositoryEventHandler DataRepositoryDataCreatedEventDelegate
        {
            get { return dataRepositoryDataCreatedEventDelegate; }
            set { dataRepositoryDataCreatedEventDelegate = value; }
        }

        public DataRepositoryEventHandler DataRepositoryDataUpdatedEventDelegate
        {
            get { return dataRepositoryDataUpdatedEventDelegate; }
            set { dataRepositoryDataUpdatedEventDelegate = value; }
        }

        public DataRepositoryEventHandler DataRepositoryDataDeletedEventDelegate
        {
            get { return dataRepositoryDataDeletedEventDelegate; }
            set { dataRepositoryDataDeletedEventDelegate = value; }
        }

        /// <summary>
        /// True only when the created, updated and deleted handlers are all null.
        /// </summary>
        public override bool CanUnadvise()
        {
            bool canUnadvise = false;
            if (dataRepositoryDataCreatedEventDelegate == null &&
                dataRepositoryDataUpdatedEventDelegate == null &&
                dataRepositoryDataDeletedEventDelegate == null)
            {
                canUnadvise = true;
            }
            return canUnadvise;
        }

        /// <summary>
        /// Entry point for the created event. Only the id array reaches the handler. Exceptions are
        /// caught, converted, handed to LogExit (which receives null on success) and rethrown after
        /// the finally block.
        /// </summary>
        public virtual void onDataCreated(int n, String[] pROIDs)
        {
            Exception mipException = null;
            // Read once so entry and exit logging stay paired within the call.
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataRepositoryNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataRepositoryNotify.onDataCreated");
                }
                Notify(pROIDs, DATA_CREATED);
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
                     "IPMSDataRepositoryNotify.onDataCreated", mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// Same flow as the created callback, routed with the updated code.
        /// </summary>
        public virtual void onDataUpdated(int n, String[] pROIDs)
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataRepositoryNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataRepositoryNotify.onDataUpdated");
                }
                Notify(pROIDs, DATA_UPDATED);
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
                     "IPMSDataRepositoryNotify.onDataUpdated", mipException);
                }
            }
            
            // The rethrow sits after the finally block so the exit log records the exception
            // before it propagates.
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// Same flow as the created callback, routed with the deleted code.
        /// </summary>
        public virtual void onDataDeleted(int n, String[] pROIDs)
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataRepositoryNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                       "IPMSDataRepositoryNotify.onDataDeleted");
                }
                Notify(pROIDs, DATA_DELETED);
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
                     "IPMSDataRepositoryNotify.onDataDeleted", mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// The id array is forwarded as the same instance the callback received, with no null or
        /// length check. A code outside the three cases does nothing.
        /// </summary>
        private void Notify(String[] pROIDs, int notificationType)
        {
            // Handlers run inside the lock, so they are serialized with other deliveries that
            // share it.
            lock(listenerLockObject)
            {
                switch (notificationType)
                {
                    case DATA_CREATED:
                        if (dataRepositoryDataCreatedEventDelegate != null)
                            dataRepositoryDataCreatedEventDelegate(pROIDs);
                        break;
                    case DATA_UPDATED:
                        if (dataRepositoryDataUpdatedEventDelegate != null)
                            dataRepositoryDataUpdatedEventDelegate(pROIDs);
                        break;
                    case DATA_DELETED:
                        if (dataRepositoryDataDeletedEventDelegate != null)
                            dataRepositoryDataDeletedEventDelegate(pROIDs);
                        break;
                }
            }
        }
    }
}
