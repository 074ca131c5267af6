using System;

// Public interfaces
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class represents the COM-.NET ComponentControlEx Notification Adapter.
    /// This class implements
    /// 1. The pure .NET Component Control event handler interface and
    /// 2. Declares force source COM event handler delegates.
    /// </summary>
    public class ComponentControlExNotifyAdapter : MarshalByRefObject
    {
        /// <summary>
        /// When COMNotifyAdapter is created, handle to the COM event Multicast delegates,
        /// which are obtained by the base notify adapter factory are set.
        /// </summary>
        #region Declarations
        private COMComponentControlExEventHandler valueChangedExitedDelegate;

        /// <summary>
        /// Assigning replaces the whole multicast list. Listeners that throw during Notify are
        /// removed from this field, so a later get can return fewer listeners or null.
        /// </summary>
        public COMComponentControlExEventHandler ValueChangedExitedDelegate
        {
            set { valueChangedExitedDelegate = value; }
            get { return valueChangedExitedDelegate; }
        }

        private ComponentControlEventHandler innerExitedEvent;
        /// <summary>
        /// Created on first read and then cached, so every later read returns the same delegate
        /// instance bound to OnComponentExited.
        /// </summary>
        public ComponentControlEventHandler AdoptedExitedEvent
        {
            get
            {
                if (innerExitedEvent == null)
                    innerExitedEvent = new ComponentControlEventHandler(OnComponentExited);

                return innerExitedEvent;
            }
        }

        /// <summary>
        /// .NET  Event Handler that gets called when the component has exited.
        /// Converts the DataObject to its COM interface and raises the COM callbacks.
        /// </summary>
        /// <param name="resultDo">DataObject of the component.</param>
        public void OnComponentExited(IDataObject resultDo)
        {
            Notify(resultDo);
        }

        private void Notify(object resultDO)
        {
            // Starts at zero so the finally block has a defined value to release when no listener
            // is set or the conversion throws.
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

                if (valueChangedExitedDelegate != null)
                {
                    //Get IDispatch interface to the app delegate
                    //obtain invocation list
                    ComUtils.returnPureAsRequestedCOMInterface(resultDO, ComUtils.IPMSDataObjectGuid, out comObj);
                    // The invocation list is a snapshot, so removing listeners from the field
                    // inside the loop does not change which listeners this loop calls.
                    System.Delegate[] invocationDelegates = valueChangedExitedDelegate.GetInvocationList();
                    int removedCount = 0;
                    // go over each and notify pure unsafe
                    for (int index = 0; index < invocationDelegates.Length; index++)
                    {
                        // Each listener is called on its own, so a failing one neither stops the
                        // rest nor escapes. It is dropped from the field instead.
                        try
                        {
                            ((COMComponentControlExEventHandler)invocationDelegates[index]).Invoke(
                                ref ComUtils.IPMSDataObjectGuid,
                                comObj);
                        }
                        catch (Exception)
                        {
                            valueChangedExitedDelegate -= (COMComponentControlExEventHandler)invocationDelegates[index];
                            removedCount++;
                        }
                    }
                    if(LogEvent.comNotification.isOn && removedCount > 0)
                    {
                        string wMsg = string.Format("{0} removed total {1} listeners from list",
                                                    "Exception while notifying OnComponentExited;", removedCount);
                        Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogWarning(LogEvent.comNotification, wMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure is parsed only for the exit log and is not rethrown to the
                // .NET event source.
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
                // Runs on every path, so the COM reference taken above is released even when a
                // listener throws.
                ComUtils.Release(comObj);
            }
        }
        #endregion
    }
}
