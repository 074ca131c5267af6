/*
 * Forwards parent/child change notifications from a COM event source to .NET handler delegates.
 * Each of the three callbacks takes a parent id and an array of child ids. It logs entry and exit
 * when logging is enabled for the interface, and passes the ids to Notify with a private event
 * code. Notify picks the matching handler under the shared listener lock. Exceptions are converted
 * and rethrown to the caller once the exit log is written. CanUnadvise reports whether no handler
 * remains.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.Repository;


namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    public class DataChildrenComToDotnetListener : ConnectionPointSinkSubscriber,
           IPMSDataChildrenNotify
    {

        /// <summary>
        /// Private routing codes for Notify; their numbering need not match the codes of other
        /// listeners.
        /// </summary>
        private const int DataChildren_CREATED = 0;
        private const int DataChildren_DELETED = 1;
        private const int DataChildren_UPDATED = 2;

        /// <summary>
        /// Any of these may be null, and then the matching event is silently dropped.
        /// </summary>
        private DataChildrenEventHandler dataChildrenCreatedEventDelegate;
        private DataChildrenEventHandler dataChildrenUpdatedEventDelegate;
        private DataChildrenEventHandler dataChildrenDeletedEventDelegate;


        /// <summary>
        /// The COM object and interface id go unchanged to the base subscriber.
        /// </summary>
        public DataChildrenComToDotnetListener(Object aComObject,
            Guid theRiid) : base(aComObject, theRiid) { }

        public DataChildrenEventHandler DataChildrenCreatedEventDelegate
        {
            get { return dataChildrenCreatedEventDelegate; }
            set { dataChildrenCreatedEventDelegate = value; }
        }

        public DataChildrenEventHandler DataChildrenUpdatedEventDelegate
        {
            get { return dataChildrenUpdatedEventDelegate; }
            set { dataChildrenUpdatedEventDelegate = value; }
        }

        public DataChildrenEventHandler DataChildrenDeletedEventDelegate
        {
            get { return dataChildrenDeletedEventDelegate; }
            set { dataChildrenDeletedEventDelegate = value; }
        }

        /// <summary>
        /// True only when the created, updated and deleted handlers are all null.
        /// </summary>
        public override bool CanUnadvise()
        {
            bool canUnadvise = false;
            if (dataChildrenCreatedEventDelegate == null &&
                dataChildrenUpdatedEventDelegate == null &&
                dataChildrenDeletedEventDelegate == null)
            {
                canUnadvise = true;
            }
            return canUnadvise;
        }

        /// <summary>
        /// Entry point for the created event. Errors from Notify or the handler are caught and
        /// converted by ComUtils.ParseException. They are passed to LogExit, which receives null on
        /// success, and are rethrown after the finally block.
        /// </summary>
        public virtual void onDataChildrenCreated(string parentROID, int n,
                                               String[] pChildrenROIDS)
        {
            Exception mipException = null;
            // Read once, so entry and exit logging are either both done or both skipped within a
            // call.
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataChildrenNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataChildrenNotify.onDataChildrenUpdated");
                }
                Notify(parentROID, pChildrenROIDS, DataChildren_CREATED);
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
                     "IPMSDataChildrenNotify.onDataChildrenUpdated", mipException);
                }
            }
            // Throwing after the finally block guarantees the exit log entry exists before the
            // exception leaves this method.
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// Same flow as the created callback, routed with the updated code.
        /// </summary>
        public virtual void onDataChildrenUpdated(string parentROID, int n,
                                               String[] pChildrenROIDS)
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataChildrenNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataChildrenNotify.onDataChildrenUpdated");
                }
                Notify(parentROID, pChildrenROIDS, DataChildren_UPDATED);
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
                     "IPMSDataChildrenNotify.onDataChildrenUpdated", mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// Same flow as the created callback, routed with the deleted code.
        /// </summary>
        public virtual void onDataChildrenDeleted(string parentROID, int n,
                                               String[] pChildrenROIDS)
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataChildrenNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataChildrenNotify.onDataChildrenDeleted");
                }
                Notify(parentROID, pChildrenROIDS, DataChildren_DELETED);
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
                     "IPMSDataChildrenNotify.onDataChildrenDeleted", mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// The parent id and children array are forwarded as received, with no null or length
        /// check, so a handler sees the same array instance the callback got. A code matching no
        /// case does nothing.
        /// </summary>
        private void Notify(string parentROID, String[] pChildrenROIDS, int notificationType)
        {
            // Holding the lock while calling the handler serializes deliveries that share this
            // lock.
            lock (listenerLockObject)
            {
                switch (notificationType)
                {
                    case DataChildren_CREATED:
                        if (DataChildrenCreatedEventDelegate != null)
                            DataChildrenCreatedEventDelegate(parentROID, pChildrenROIDS);
                        break;
                    case DataChildren_DELETED:
                        if (DataChildrenDeletedEventDelegate != null)
                            DataChildrenDeletedEventDelegate(parentROID, pChildrenROIDS);
                        break;
                    case DataChildren_UPDATED:
                        if (DataChildrenUpdatedEventDelegate != null)
                            DataChildrenUpdatedEventDelegate(parentROID, pChildrenROIDS);
                        break;
                }
            }
        }
    }
}
