using System;

// Public interfaces
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class represents the COM-.NET ComponentControl Notification Adapter.
    /// This class implements
    /// 1. The pure .NET Component Control event handler interface and
    /// 2. Declares force source COM event handler delegates.
    /// </summary>
    public class ComponentControlNotifyAdapter : MarshalByRefObject
    {
        /// <summary>
        /// When COMNotifyAdapter is created, handle to the COM event Multicast delegates,
        /// which are obtained by the base notify adapter factory are set.
        /// </summary>
        #region Declarations
        private COMComponentControlEventHandler valueChangedInitializedDelegate;

        /// <summary>
        /// Assigning replaces the whole multicast list for this event. After a notification in
        /// which listeners threw, Notify writes this field back without them.
        /// </summary>
        public COMComponentControlEventHandler ValueChangedInitializedDelegate
        {
            set { valueChangedInitializedDelegate = value; }
            get { return valueChangedInitializedDelegate; }
        }

        private COMComponentControlEventHandler valueChangedActivatedDelegate;

        public COMComponentControlEventHandler ValueChangedActivatedDelegate
        {
            set { valueChangedActivatedDelegate = value; }
            get { return valueChangedActivatedDelegate; }
        }

        private COMComponentControlEventHandler valueChangedDeactivatedDelegate;

        public COMComponentControlEventHandler ValueChangedDeactivatedDelegate
        {
            set { valueChangedDeactivatedDelegate = value; }
            get { return valueChangedDeactivatedDelegate; }
        }

        private COMComponentControlEventHandler valueChangedShutdownCompletedDelegate;

        public COMComponentControlEventHandler ValueChangedShutdownCompletedDelegate
        {
            set { valueChangedShutdownCompletedDelegate = value; }
            get { return valueChangedShutdownCompletedDelegate; }
        }

        private ComponentControlEventHandler innerInitializedEvent;
        /// <summary>
        /// Cached on first read. Each of the four Adopted properties binds one handler, and each
        /// handler passes one NotificationType.
        /// </summary>
        public ComponentControlEventHandler AdoptedInitializedEvent
        {
            get
            {
                if (innerInitializedEvent == null)
                    innerInitializedEvent = new ComponentControlEventHandler(OnComponentInitialized);

                return innerInitializedEvent;
            }
        }

        private ComponentControlEventHandler innerActivatedEvent;
        public ComponentControlEventHandler AdoptedActivatedEvent
        {
            get
            {
                if (innerActivatedEvent == null)
                    innerActivatedEvent = new ComponentControlEventHandler(OnComponentActivated);

                return innerActivatedEvent;
            }
        }

        private ComponentControlEventHandler innerDeactivatedEvent;
        public ComponentControlEventHandler AdoptedDeactivatedEvent
        {
            get
            {
                if (innerDeactivatedEvent == null)
                    innerDeactivatedEvent = new ComponentControlEventHandler(OnComponentDeactivated);

                return innerDeactivatedEvent;
            }
        }

        private ComponentControlEventHandler innerShutdownCompletedEvent;
        public ComponentControlEventHandler AdoptedShutdownCompletedEvent
        {
            get
            {
                if (innerShutdownCompletedEvent == null)
                    innerShutdownCompletedEvent = new ComponentControlEventHandler(OnComponentShutdownCompleted);

                return innerShutdownCompletedEvent;
            }
        }

        /// <summary>
        /// .NET  Event Handler that gets called when the component is initialized.
        /// Converts the DataObject to its COM interface and raises the COM callbacks.
        /// </summary>
        /// <param name="resultDo">DataObject of the component.</param>
        public void OnComponentInitialized(IDataObject resultDo)
        {
            Notify(resultDo, NotificationType.componentInitialized);
        }

        /// <summary>
        /// .NET  Event Handler that gets called when the component is activated.
        /// Converts the DataObject to its COM interface and raises the COM callbacks.
        /// </summary>
        /// <param name="resultDo">DataObject of the component.</param>
        public void OnComponentActivated(IDataObject resultDo)
        {
            Notify(resultDo, NotificationType.componentActivate);
        }

        /// <summary>
        /// .NET  Event Handler that gets called when the component is deactivated.
        /// Converts the DataObject to its COM interface and raises the COM callbacks.
        /// </summary>
        /// <param name="resultDo">DataObject of the component.</param>
        public void OnComponentDeactivated(IDataObject resultDo)
        {
            Notify(resultDo, NotificationType.componentDeactivated);
        }

        /// <summary>
        /// .NET  Event Handler that gets called when the component shutdown is completed.
        /// Converts the DataObject to its COM interface and raises the COM callbacks.
        /// </summary>
        /// <param name="resultDo">DataObject of the component.</param>
        public void OnComponentShutdownCompleted(IDataObject resultDo)
        {
            Notify(resultDo, NotificationType.componentShutdownCompleted);
        }

        /// <summary>
        /// componentInitialized is 1, so the others are 2, 3 and 4. The default value 0 matches no
        /// case in Notify and selects no delegate.
        /// </summary>
        private enum NotificationType
        {
            componentInitialized = 1,
            componentActivate,
            componentDeactivated,
            componentShutdownCompleted,
        };

        private void Notify(object resultDO, NotificationType type)
        {
            IntPtr comObj = IntPtr.Zero;

            Exception e = null;

            bool isDebugLog = ComUtils.EntryExitLogging("IComponentControlEvents");

            try
            {
                if (isDebugLog)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                        "IComponentControlEvents.Notify");
                }
                
                // Stays null for a type with no case, which skips the notification entirely.
                COMComponentControlEventHandler notifyDelegate = null;

                switch (type)
                {   
                    case NotificationType.componentInitialized:
                        notifyDelegate = valueChangedInitializedDelegate;
                        break;
                    case NotificationType.componentActivate:
                        notifyDelegate = valueChangedActivatedDelegate;
                        break;
                    case NotificationType.componentDeactivated:
                        notifyDelegate = valueChangedDeactivatedDelegate;
                        break;
                    case NotificationType.componentShutdownCompleted:
                        notifyDelegate = valueChangedShutdownCompletedDelegate;
                        break;
                }

                if (notifyDelegate != null)
                {
                    //Get IDispatch interface to the app delegate
                    //obtain invocation list
                    System.Delegate[] invocationDelegates = notifyDelegate.GetInvocationList();

                    // The data object is converted only when at least one listener exists.
                    // Otherwise comObj stays zero.
                    ComUtils.returnPureAsRequestedCOMInterface(resultDO, ComUtils.IPMSDataObjectGuid, out comObj);
                    int removedCount = 0;
                    // go over each and notify pure unsafe
                    for (int index = 0; index < invocationDelegates.Length; index++)
                    {
                        // Each listener has its own try, so one that throws is dropped and the
                        // remaining ones still run.
                        try
                        {
                            ((COMComponentControlEventHandler)invocationDelegates[index]).Invoke(
                                ref ComUtils.IPMSDataObjectGuid,
                                comObj);
                        }
                        catch (Exception)
                        {
                            // Delegates are immutable. -= builds a new delegate in the local only,
                            // and the field keeps the old list until the write-back below. If
                            // every listener fails, the local ends as null.
                            notifyDelegate -= (COMComponentControlEventHandler)invocationDelegates[index];
                            removedCount++;
                        }
                    }
                    // Written back only when something was removed, using the same mapping as the
                    // first switch so each event keeps its own list. Example: with three listeners
                    // of which one throws, the field ends up holding the other two.
                    if (removedCount > 0)
                    {
                        switch (type)
                        {
                            case NotificationType.componentInitialized:
                                valueChangedInitializedDelegate = notifyDelegate;
                                break;
                            case NotificationType.componentActivate:
                                valueChangedActivatedDelegate = notifyDelegate;
                                break;
                            case NotificationType.componentDeactivated:
                                valueChangedDeactivatedDelegate = notifyDelegate;
                                break;
                            case NotificationType.componentShutdownCompleted:
                                valueChangedShutdownCompletedDelegate = notifyDelegate;
                                break;
                        }
                    }
                    // With the enum member name, the message reads, for example, "Exception while
                    // notifying componentActivate; removed total 1 listeners from list".
                    if (LogEvent.comNotification.isOn && removedCount > 0)
                    {
                        string wMsg = string.Format("Exception while notifying {0}; removed total {1} listeners from list",
                                                    type, removedCount);
                        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.comNotification, wMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Parsed only for the exit log, and not rethrown.
                e = ComUtils.ParseException(ex);
            }
            finally
            {
                if (isDebugLog)
                {
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name,
                        "IComponentControlEvents.Notify",
                        e);
                }
                // Released on every path, including when a listener or the conversion throws.
                ComUtils.Release(comObj);
            }
        }
        #endregion
    }
}
