/*
 * Relays per-object deleted and updated notifications, each carrying a single roid string, to two
 * caller-assigned COMDataObjectEventHandler delegates. Callers read AdoptedDataObjectDeletedEvent
 * or AdoptedDataObjectUpdatedEvent to get a DataObjectEventHandler bound to this instance, and
 * raising that handler reaches OnDataObjectDeleted or OnDataObjectUpdated. The lowercase onData
 * methods take the same path. Every route ends in Notify, which picks the target delegate by an
 * integer code and wraps the call in optional entry and exit logging. Deriving from
 * MarshalByRefObject means callers in another application domain get a proxy to this instance
 * rather than a copy.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using System;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    public class DataObjectNotifyAdapter : MarshalByRefObject
    {
        /// <summary>
        /// Integer codes that Notify switches on; any other value matches no case and nothing is
        /// called.
        /// </summary>
        private const int dataObjectDeleted = 1;
        private const int dataObjectUpdated = 2;

        /// <summary>
        /// Both stay null until set through the properties, and Notify skips a null one, so an
        /// adapter with nothing assigned does nothing when notified.
        /// </summary>
        private COMDataObjectEventHandler dataObjectUpdatedDelegate = null;
        private COMDataObjectEventHandler dataObjectDeletedDelegate = null;

        public COMDataObjectEventHandler DataObjectUpdatedDelegate
        {
            get { return dataObjectUpdatedDelegate; }
            set { dataObjectUpdatedDelegate = value; }
        }

        public void onDataUpdated(string roid)
        {
            Notify(roid, dataObjectUpdated);
        }

        public void onDataDeleted(string roid)
        {
            Notify(roid, dataObjectDeleted);
        }

        public COMDataObjectEventHandler DataObjectDeletedDelegate
        {
            get { return dataObjectDeletedDelegate; }
            set { dataObjectDeletedDelegate = value; }
        }

        /// <summary>
        /// The EventHandler to Add COBRA listners to. The InvocationList of this class will link to the COM provided
        /// ..Delegate properties this class exposes.
        /// </summary>
        private DataObjectEventHandler innerDataObjectDeletedEvent = null;
        private DataObjectEventHandler innerDataObjectUpdatedEvent = null;

        /// <summary>
        /// Built on first read and cached, so later reads return the same delegate instance.
        /// </summary>
        public DataObjectEventHandler AdoptedDataObjectDeletedEvent
        {
            get
            {
                if (innerDataObjectDeletedEvent == null)
                    innerDataObjectDeletedEvent = new DataObjectEventHandler(OnDataObjectDeleted);

                return innerDataObjectDeletedEvent;
            }
        }
        public DataObjectEventHandler AdoptedDataObjectUpdatedEvent
        {
            get
            {
                if (innerDataObjectUpdatedEvent == null)
                    innerDataObjectUpdatedEvent = new DataObjectEventHandler(OnDataObjectUpdated);

                return innerDataObjectUpdatedEvent;
            }
        }

        public void OnDataObjectDeleted(string roid)
        {
            Notify(roid, dataObjectDeleted);
        }

        public void OnDataObjectUpdated(string roid)
        {
            Notify(roid, dataObjectUpdated);
        }

        /// <summary>
        /// Errors thrown by a target are caught, turned into comException by
        /// ComUtils.ParseException, and only passed to LogExit. Nothing is rethrown, so whoever
        /// raised the event never sees the failure, and a failing target stays assigned.
        /// </summary>
        private void Notify(string roid, int type)
        {
            Exception comException = null;
            // Read once per call so LogEntry and LogExit stay paired; both event types are logged
            // under the same OnDataObjectChanged name.
            bool logCallEntryExit = ComUtils.EntryExitLogging("IPMSDataObjectEvents");

            try
            {
                if (logCallEntryExit)
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name, "IPMSDataObjectEvents.OnDataObjectChanged");

                switch (type)
                {
                    case dataObjectDeleted:
                        if (dataObjectDeletedDelegate != null)
                            dataObjectDeletedDelegate(roid);
                        break;
                    case dataObjectUpdated:
                        if (dataObjectUpdatedDelegate != null)
                            dataObjectUpdatedDelegate(roid);
                        break;
                }
            }
            catch (Exception ex)
            {
                comException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (logCallEntryExit)
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name, "IPMSDataObjectEvents.OnDataObjectChanged", comException);
            }
        }
    }
}
