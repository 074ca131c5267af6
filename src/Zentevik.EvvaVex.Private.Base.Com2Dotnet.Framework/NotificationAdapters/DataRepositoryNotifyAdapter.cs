/*
 * Forwards repository created, deleted and updated notifications, each a string array, to three
 * caller-assigned COMDataRepositoryEventHandler delegates, passing the array together with its
 * length. The Adopted properties hand out lazily built DataRepositoryEventHandler instances bound
 * to OnDataCreated, OnDataDeleted and OnDataUpdated, and all three funnel into Notify with a
 * RepositoryEvent value. Notify calls each listener in the chosen delegate's invocation list on
 * its own, drops any listener that throws, and writes the shortened chain back to the matching
 * field. Entry and exit logging wraps the whole call when it is enabled.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using System;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    public class DataRepositoryNotifyAdapter : MarshalByRefObject
    {
        /// <summary>
        /// Each field may hold a multicast chain. A listener removed after a failure is gone for
        /// all later notifications of that kind, until a caller assigns the property again.
        /// </summary>
        private COMDataRepositoryEventHandler dataCreatedDelegate = null;
        private COMDataRepositoryEventHandler dataUpdatedDelegate = null;
        private COMDataRepositoryEventHandler dataDeletedDelegate = null;

        public COMDataRepositoryEventHandler DataCreatedDelegate
        {
            get { return dataCreatedDelegate; }
            set { dataCreatedDelegate = value; }
        }

        public COMDataRepositoryEventHandler DataUpdatedDelegate
        {
            get { return dataUpdatedDelegate; }
            set { dataUpdatedDelegate = value; }
        }

        public COMDataRepositoryEventHandler DataDeletedDelegate
        {
            get { return dataDeletedDelegate; }
            set { dataDeletedDelegate = value; }
        }

        /// <summary>
        /// The EventHandler to Add COBRA listeners to. The InvocationList of this class will link to the COM provided
        /// ..Delegate properties this class exposes.
        /// </summary>
        private DataRepositoryEventHandler innerDataCreatedEvent = null;
        private DataRepositoryEventHandler innerDataDeletedEvent = null;
        private DataRepositoryEventHandler innerDataUpdatedEvent = null;
        /// <summary>
        /// Created on first read and cached, so repeated reads give the same delegate instance.
        /// </summary>
        public DataRepositoryEventHandler AdoptedDataCreatedEvent
        {
            get
            {
                if (innerDataCreatedEvent == null)
                    innerDataCreatedEvent = new DataRepositoryEventHandler(OnDataCreated);

                return innerDataCreatedEvent;
            }
        }

        public DataRepositoryEventHandler AdoptedDataDeletedEvent
        {
            get
            {
                if (innerDataDeletedEvent == null)
                    innerDataDeletedEvent = new DataRepositoryEventHandler(OnDataDeleted);

                return innerDataDeletedEvent;
            }
        }

        public DataRepositoryEventHandler AdoptedDataUpdatedEvent
        {
            get
            {
                if (innerDataUpdatedEvent == null)
                    innerDataUpdatedEvent = new DataRepositoryEventHandler(OnDataUpdated);

                return innerDataUpdatedEvent;
            }
        }

        /// <summary>
        /// list.Length is read here before Notify runs, so a null array throws
        /// NullReferenceException in this method, outside Notify's try block and its logging.
        /// </summary>
        public void OnDataCreated(string[] list)
        {
            Notify(list.Length, list, RepositoryEvent.dataCreated);
        }

        public void OnDataDeleted(string[] list)
        {
            Notify(list.Length, list, RepositoryEvent.dataDeleted);
        }

        public void OnDataUpdated(string[] list)
        {
            Notify(list.Length, list, RepositoryEvent.dataUpdated);
        }

        private enum RepositoryEvent
        {
            dataCreated,
            dataDeleted,
            dataUpdated
        }

        private void Notify(int length, string[] list, RepositoryEvent type)
        {
            Exception comException = null;
            bool logCallEntryExit = ComUtils.EntryExitLogging("IPMSDataRepositoryEvents");

            try
            {
                if (logCallEntryExit)
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name, "IPMSDataRepositoryEvents.OnDataRepositoryChanged");

                // The chain is copied into a local, and delegates are immutable, so the -= below
                // builds new chains on this local only. The field changes only when the write-back
                // switch runs.
                COMDataRepositoryEventHandler eventHandler = null;
                switch (type)
                {
                    case RepositoryEvent.dataCreated:
                        eventHandler = dataCreatedDelegate;
                        break;
                    case RepositoryEvent.dataDeleted:
                        eventHandler = dataDeletedDelegate;
                        break;
                    case RepositoryEvent.dataUpdated:
                        eventHandler = dataUpdatedDelegate;
                        break;
                }

                if (eventHandler != null)
                {
                    // do manual invocation so that we can ignore and remove any listeners that fail
                    System.Delegate[] arrayDelegates = eventHandler.GetInvocationList();
                    // GetInvocationList returns a snapshot array, so removing listeners inside the
                    // loop does not disturb the iteration.
                    int count = 0;
                    for (int i = 0; i < arrayDelegates.Length; i++)
                    {
                        try
                        {
                            ((COMDataRepositoryEventHandler)arrayDelegates[i])(length, list);
                        }
                        catch (Exception)
                        {
                            // -= drops the last occurrence of that listener from the local chain.
                            // If every listener throws, eventHandler ends up null and that null is
                            // written back.
                            eventHandler -= (COMDataRepositoryEventHandler)arrayDelegates[i];
                            count++;
                        }
                    }
                    // For example, with three listeners where only the second throws, count is 1
                    // and the field is replaced by a chain holding the first and third. With count
                    // 0 the field is left as it was.
                    if (count > 0)
                    {
                        switch (type)
                        {
                            case RepositoryEvent.dataCreated:
                                dataCreatedDelegate = eventHandler;
                                break;
                            case RepositoryEvent.dataDeleted:
                                dataDeletedDelegate = eventHandler;
                                break;
                            case RepositoryEvent.dataUpdated:
                                dataUpdatedDelegate = eventHandler;
                                break;
                        }
                    }
                    // The warning names the RepositoryEvent value, such as dataDeleted, and the
                    // number of listeners removed. It is written only when the comNotification log
                    // event is on.
                    if (LogEvent.comNotification.isOn && count > 0)
                    {
                        string debugInfo = string.Format("Exception while notifying {0}; removed total {1} listeners from list", type, count);
                        Log.LogWarning(LogEvent.comNotification, debugInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-listener calls, such as in entry logging, are parsed
                // only for LogExit and are not rethrown.
                comException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (logCallEntryExit)
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name, "IPMSDataRepositoryEvents.OnDataRepositoryChanged", comException);
            }
        }
    }
}
