/*
 * Relays .NET data children events, which carry a parent roid and a list of child roids, to COM
 * listeners as plain strings without any COM interface conversion. The adapter factory assigns the
 * COM multicast delegates through the properties, and the cached Adopted handlers are subscribed
 * to the .NET events. Each handler calls Notify with the list length and a created, deleted or
 * updated code. Notify can write a trace, copies the matching delegate field to a local, and
 * invokes each target on its own. Any target that throws is dropped, and the trimmed chain is
 * written back to the field. Any other exception is swallowed.
 */
using System;
using System.Text;
using Zentevik.EvvaVex.Public.Interfaces.Job;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Interfaces.Services.FSF;


namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class represents the COM-.NET DataChildren Notification Adapter.
    /// This class implements
    /// 1. The pure .NET DataChildren event handler interface and
    /// 2. Declares force source COM event handler delegates.
    /// </summary>
    public class DataChildrenNotifyAdapter : MarshalByRefObject
    {
        /// <summary>
        /// When COMNotifyAdapter is created, handle to the COM event Multicast delegates,
        /// which are obtained by the base notify adapter factory are set.
        /// </summary>
        #region Declarations
        private COMDataChildrenEventHandler dataChildrenCreatedDelegate;

        /// <summary>
        /// Setting the property replaces the whole chain. Notify may later shorten this chain by
        /// dropping targets that threw.
        /// </summary>
        public COMDataChildrenEventHandler DataChildrenCreatedDelegate
        {
            set { dataChildrenCreatedDelegate = value; }
            get { return dataChildrenCreatedDelegate; }
        }

        private COMDataChildrenEventHandler dataChildrenUpdatedDelegate;

        public COMDataChildrenEventHandler DataChildrenUpdatedDelegate
        {
            set { dataChildrenUpdatedDelegate = value; }
            get { return dataChildrenUpdatedDelegate; }
        }

        private COMDataChildrenEventHandler dataChildrenDeletedDelegate;

        public COMDataChildrenEventHandler DataChildrenDeletedDelegate
        {
            set { dataChildrenDeletedDelegate = value; }
            get { return dataChildrenDeletedDelegate; }
        }

        /// <summary>
        /// The handler is created on the first get and reused after that, so each get returns the
        /// same instance bound to OnDataChildrenCreated.
        /// </summary>
        private DataChildrenEventHandler innerDataChildrenCreatedEvent;
        public DataChildrenEventHandler AdoptedDataChildrenCreatedEvent
        {
            get
            {
                if (innerDataChildrenCreatedEvent == null)
                    innerDataChildrenCreatedEvent = new DataChildrenEventHandler(OnDataChildrenCreated);

                return innerDataChildrenCreatedEvent;
            }
        }

        private DataChildrenEventHandler innerDataChildrenDeletedEvent;
        public DataChildrenEventHandler AdoptedDataChildrenDeletedEvent
        {
            get
            {
                if (innerDataChildrenDeletedEvent == null)
                    innerDataChildrenDeletedEvent = new DataChildrenEventHandler(OnDataChildrenDeleted);

                return innerDataChildrenDeletedEvent;
            }
        }

        private DataChildrenEventHandler innerDataChildrenUpdatedEvent;
        public DataChildrenEventHandler AdoptedDataChildrenUpdatedEvent
        {
            get
            {
                if (innerDataChildrenUpdatedEvent == null)
                    innerDataChildrenUpdatedEvent = new DataChildrenEventHandler(OnDataChildrenUpdated);

                return innerDataChildrenUpdatedEvent;
            }
        }

        /// <summary>
        /// .NET  Event Handler that gets called when children are created
        /// under a parent. Raises the COM callbacks.
        /// </summary>
        /// <param name="parentRoid">Roid of the parent.</param>
        /// <param name="list">Roids of the created children.</param>
        public void OnDataChildrenCreated(string parentRoid,string[] list)
        {
            // The length is passed separately because the COM delegate takes an explicit count
            // next to the array. A null list throws here, before Notify's try block, so that error
            // reaches the event raiser.
            Notify(parentRoid, list.Length, list, DataChildrenEvent.dataChildrenCreated);
        }

        /// <summary>
        /// .NET  Event Handler that gets called when children are deleted
        /// from a parent. Raises the COM callbacks.
        /// </summary>
        /// <param name="parentRoid">Roid of the parent.</param>
        /// <param name="list">Roids of the deleted children.</param>
        public void OnDataChildrenDeleted(string parentRoid, string[] list)
        {
            // Same as OnDataChildrenCreated, but with the deleted code.
            Notify(parentRoid, list.Length, list, DataChildrenEvent.dataChildrenDeleted);
        }

        /// <summary>
        /// .NET  Event Handler that gets called when children of a parent
        /// are updated. Raises the COM callbacks.
        /// </summary>
        /// <param name="parentRoid">Roid of the parent.</param>
        /// <param name="list">Roids of the updated children.</param>
        public void OnDataChildrenUpdated(string parentRoid, string[] list)
        {
            // Same as OnDataChildrenCreated, but with the updated code.
            Notify(parentRoid, list.Length, list, DataChildrenEvent.dataChildrenUpdated);
        }


        /// <summary>
        /// The values are 0, 1 and 2. They are used only inside this class, to pick a delegate
        /// field and to name the event in log text.
        /// </summary>
        private enum DataChildrenEvent
        {
            dataChildrenCreated,
            dataChildrenDeleted,
            dataChildrenUpdated
        }

        /// <summary>
        /// Unlike the attribute adapters, this Notify calls each listener separately and removes
        /// the ones that fail, so one failing listener does not block the others.
        /// </summary>
        private void Notify(string parentRoid, int length, string[] list, DataChildrenEvent type)
        {
            try
            {
                // The trace is built only when notification logging is on. For parent P with
                // children A and B, it lists the event type, then Parent Roid [P], then ROIDS with
                // A and B each on its own indented line.
                if (LogEvent.comNotification.isOn)
                {
                    StringBuilder dataChildrenEventTraceLog = new StringBuilder("COM - .Net Event Notification\n     ");
                    dataChildrenEventTraceLog.Append(" Notification Interface [IDataChildrenEvent] ");


                    dataChildrenEventTraceLog.Append(" Event type [");
                    dataChildrenEventTraceLog.Append(type);
                    dataChildrenEventTraceLog.Append("]\n         Parent Roid [");
                    dataChildrenEventTraceLog.Append(parentRoid);
                    dataChildrenEventTraceLog.Append("]\n        ROIDS {");

                    // Each child roid gets one line, so the trace grows with the list. An empty
                    // list gives an empty ROIDS block.
                    for(int count=0; count<list.Length; count++)
                    {
                        dataChildrenEventTraceLog.Append("\n            ");
                        dataChildrenEventTraceLog.Append(list[count]);
                        
                    }
                    dataChildrenEventTraceLog.Append("\n        }");
                    Log.LogInfo(LogEvent.comNotification, dataChildrenEventTraceLog.ToString());
                }

                // Removals act on this local copy, so the field keeps its old chain until the
                // write-back below.
                COMDataChildrenEventHandler notifyDelegate = null;
                switch (type)
                {
                    case DataChildrenEvent.dataChildrenCreated:
                        notifyDelegate = dataChildrenCreatedDelegate;
                        break;
                    case DataChildrenEvent.dataChildrenDeleted:
                        notifyDelegate = dataChildrenDeletedDelegate;
                        break;
                    case DataChildrenEvent.dataChildrenUpdated:
                        notifyDelegate = dataChildrenUpdatedDelegate;
                        break;
                }

                // GetInvocationList gives a fixed snapshot, so removing targets from the local
                // chain during the loop does not change which targets are called.
                if (notifyDelegate != null)
                {
                    //Get IDispatch interface to the app delegate
                    //call invoke on it passing the type cast object
                    System.Delegate[] invocationDelegates = notifyDelegate.GetInvocationList();
                    // This counts the targets that threw. It drives both the write-back and the
                    // warning.
                    int removedCount = 0;
                    for (int index = 0; index < invocationDelegates.Length; index++)
                    {
                        // The same parentRoid, length and list references go to every target.
                        try
                        {
                            ((COMDataChildrenEventHandler)invocationDelegates[index]).Invoke(parentRoid, length, list);
                        }
                        catch (Exception)
                        {
                            // Removing the failed target from the local chain keeps it out of
                            // later notifications once the chain is written back. For example,
                            // with targets A, B and C where B throws, removedCount is 1 and the
                            // chain becomes A then C.
                            removedCount++;
                            notifyDelegate -= (COMDataChildrenEventHandler)invocationDelegates[index];
                        }
                    }
                    // The field is rewritten only when something was removed. If every target
                    // threw, notifyDelegate is null by now, so the field is cleared.
                    if (removedCount > 0)
                    {
                        // The switch writes the trimmed chain back to the same field the switch
                        // above read from.
                        switch (type)
                        {
                            case DataChildrenEvent.dataChildrenCreated:
                                dataChildrenCreatedDelegate = notifyDelegate;
                                break;
                            case DataChildrenEvent.dataChildrenDeleted:
                                dataChildrenDeletedDelegate = notifyDelegate;
                                break;
                            case DataChildrenEvent.dataChildrenUpdated:
                                dataChildrenUpdatedDelegate = notifyDelegate;
                                break;
                        }
                    }

                    // The warning reports how many listeners were dropped for this event type.
                    if (LogEvent.comNotification.isOn && removedCount > 0)
                    {
                        string wMsg = string.Format("Exception while notifying {0}; removed {1} listeners from list",
                                                    type, removedCount);
                        Log.LogWarning(LogEvent.comNotification, wMsg);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception outside the per-target try is swallowed with no log, including one
                // from building the trace, for example a null list.
                return;
            }
        }
        #endregion
    }
}
