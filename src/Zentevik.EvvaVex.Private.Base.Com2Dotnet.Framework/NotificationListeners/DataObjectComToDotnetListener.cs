/*
 * Forwards per-object deleted and updated notifications from a COM event source to .NET handlers.
 * Each callback receives an object id, logs entry and exit when enabled, and calls Notify with a
 * private event code. Notify invokes the matching handler under the shared listener lock.
 * Exceptions are converted, logged on exit and rethrown. CanUnadvise is true once both handlers
 * are cleared.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    public class DataObjectComToDotnetListener : ConnectionPointSinkSubscriber,
        IPMSDataObjectNotify
    {

        /// <summary>
        /// Only two codes exist because this listener routes just the deleted and updated events.
        /// </summary>
        private const int DATAOBJECT_DELETED= 1;
        private const int DATAOBJECT_UPDATED = 2;

        /// <summary>
        /// Either may be null, in which case the matching notification reaches no handler.
        /// </summary>
        private DataObjectEventHandler dataObjectUpdatedEventDelegate;
        private DataObjectEventHandler dataObjectDeletedEventDelegate;


        public DataObjectComToDotnetListener(Object aComObject,
            Guid theRiid) : base(aComObject, theRiid) { }

        public DataObjectEventHandler DataObjectUpdatedEventDelegate
        {
            get { return dataObjectUpdatedEventDelegate; }
            set { dataObjectUpdatedEventDelegate = value; }
        }

        public DataObjectEventHandler DataObjectDeletedEventDelegate
        {
            get { return dataObjectDeletedEventDelegate; }
            set { dataObjectDeletedEventDelegate = value; }
        }

        /// <summary>
        /// True only when both handlers are null.
        /// </summary>
        public override bool CanUnadvise()
        {
            bool canUnadvise = false;
            if (dataObjectDeletedEventDelegate == null && dataObjectUpdatedEventDelegate == null)
            {
                canUnadvise = true;
            }
            return canUnadvise;
        }

        /// <summary>
        /// Entry point for the deleted event. Exceptions are caught, converted by
        /// ComUtils.ParseException and passed to LogExit. They are rethrown after the finally
        /// block, so the exit entry is written first.
        /// </summary>
        public virtual void onDataDeleted(String roid)
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataObjectNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataObjectNotify.onDataObjectUpdated");
                }
                Notify(roid, DATAOBJECT_DELETED);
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
                     "IPMSDataObjectNotify.onDataObjectUpdated", mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// Same flow as the deleted callback, routed with the updated code.
        /// </summary>
        public virtual void onDataUpdated(String roid)
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataObjectNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataObjectNotify.onDataObjectUpdated");
                }
                Notify(roid, DATAOBJECT_UPDATED);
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
                     "IPMSDataObjectNotify.onDataObjectUpdated", mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// The id string is passed to the handler as received, with no null check.
        /// </summary>
        private void Notify(String roid, int notificationType)
        {
            // The handler runs while the lock is held, serializing it with other deliveries that
            // take the same lock.
            lock(listenerLockObject)
            {
                switch (notificationType)
                {
                    case DATAOBJECT_DELETED:
                        if (dataObjectDeletedEventDelegate != null)
                            dataObjectDeletedEventDelegate(roid);
                        break;

                    case DATAOBJECT_UPDATED:
                        if (dataObjectUpdatedEventDelegate != null)
                            dataObjectUpdatedEventDelegate(roid);
                        break;
                }
            }
        }
    }

}
