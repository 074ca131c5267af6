/*
 * Relays five native task-control callbacks to managed delegates. Validated and executed carry a
 * task object and a result object, while stopped, suspended and resumed carry one data object.
 * Each callback follows the same path: read the logging switch, log entry, check each interface id
 * against IPMSDataObjectGuid, wrap each pointer with PureDotnetWrapperFactory, then invoke its own
 * delegate under listenerLockObject. Any exception is converted by ComUtils.ParseException, logged
 * on exit and rethrown. The five delegates are independent slots, and CanUnadvise reports true
 * only when all of them are null.
 */
using System;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Services.ComponentControl;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    /// <summary>
    /// TaskControlComToDotnetListener.
    /// </summary>
    public class TaskControlComToDotnetListener :
    ConnectionPointSinkSubscriber,
    IPMSTaskControlNotify
    {
        /// <summary>
        /// taskValidatedEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskControlEventHandler taskValidatedEventDelegate = null;

        /// <summary>
        /// taskExecutedEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskControlEventHandler taskExecutedEventDelegate = null;

        /// <summary>
        /// taskStoppedEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskExecutionControlEventHandler taskStoppedEventDelegate = null;

        /// <summary>
        /// taskSuspendedEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskExecutionControlEventHandler taskSuspendedEventDelegate = null;

        /// <summary>
        /// taskResumedEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskExecutionControlEventHandler taskResumedEventDelegate = null;

        /// <summary>
        /// Initializes a new instance of the TaskControlComToDotnetListener class.
        /// </summary>
        /// <param name="aComObject">a com object.</param>
        /// <param name="theRiid">theRiid.</param>
        public TaskControlComToDotnetListener(
            object aComObject, ref Guid theRiid)
            : base(aComObject, theRiid)
        {
        }

        /// <summary>
        /// Gets or sets the event Task Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskControlEventHandler TaskValidatedEventDelegate
        {
            get
            {
                return taskValidatedEventDelegate;
            }

            set
            {
                // Plain assignment: setting null detaches the handler, and callbacks arriving
                // afterwards return without notifying.
                taskValidatedEventDelegate = value;
            }
        }

        /// <summary>
        /// Gets or sets the event Task Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskControlEventHandler TaskExecutedEventDelegate
        {
            get
            {
                return taskExecutedEventDelegate;
            }

            set
            {
                taskExecutedEventDelegate = value;
            }
        }

        /// <summary>
        /// Gets or sets the event Task Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskExecutionControlEventHandler TaskStoppedEventDelegate
        {
            get
            {
                return taskStoppedEventDelegate;
            }

            set
            {
                taskStoppedEventDelegate = value;
            }
        }

        /// <summary>
        /// Gets or sets the event Task Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskExecutionControlEventHandler TaskSuspendedEventDelegate
        {
            get
            {
                return taskSuspendedEventDelegate;
            }

            set
            {
                taskSuspendedEventDelegate = value;
            }
        }

        /// <summary>
        /// Gets or sets the event Task Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.TaskExecutionControlEventHandler TaskResumedEventDelegate
        {
            get
            {
                return taskResumedEventDelegate;
            }

            set
            {
                taskResumedEventDelegate = value;
            }
        }

        /// <summary>
        /// CanUnadvise.
        /// </summary>
        /// <returns>true if all event handler are null else false.</returns>
        public override bool CanUnadvise()
        {
            bool retVal = false;

            // All five slots must be empty. A single attached handler of either kind keeps the
            // listener advised; for example, only TaskResumedEventDelegate set gives false.
            if ((null == taskValidatedEventDelegate) &&
            (null == taskExecutedEventDelegate) &&
            (null == taskStoppedEventDelegate) &&
            (null == taskSuspendedEventDelegate) &&
            (null == taskResumedEventDelegate))
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// suspended.
        /// </summary>
        /// <param name="riid">as Guid.</param>
        /// <param name="pIDataObject">as IntPtr.</param>
        public virtual void suspended(ref Guid riid, IntPtr pIDataObject)
        {
            // Holds a converted exception until logging in finally is done; it stays null on
            // success or on the early return.
            Exception raisedException = null;

            // Read once so the entry log and the exit log in finally follow the same setting.
            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSTaskControlNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    // The same label string is passed to LogEntry and LogExit below, so the entry
                    // and exit records of this callback pair up under it.
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.initialized");
                }

                // Only the data object id is accepted; any other riid reaches the else branch and
                // ends as a rethrown exception.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    // The wrapper is built before the lock and before the handler check, so it
                    // exists even when no handler is attached.
                    object lDataObject =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                    pIDataObject, "CPMSDataObject");

                    // The handler runs while the lock is held, so other code locking
                    // listenerLockObject waits until it returns.
                    lock (listenerLockObject)
                    {
                        // return if no delegate is available to notify receiver
                        if (null == taskSuspendedEventDelegate)
                        {
                            // Returning inside try still runs finally, which logs the exit with a
                            // null exception.
                            return;
                        }
                        else
                        {
                            // This is a hard cast: a wrapper that is not an IDataObject raises
                            // InvalidCastException, which the catch below converts.
                            taskSuspendedEventDelegate(
                                (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)lDataObject);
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
                    "TaskControlComToDotnetListener:");
                    lExceptionMessage.Append(
                    " suspended method");
                    // Thrown inside try, so it goes through the catch and ParseException like any
                    // other failure.
                    throw new
                    ArgumentException(lExceptionMessage.ToString());
                }
            }
            catch (Exception e)
            {
                // Stored instead of rethrown so that LogExit can record it first.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.initialized",
                    raisedException);
                }
            }

            if (raisedException != null)
            {
                // Rethrown after the exit log, so the caller receives the converted exception.
                throw raisedException;
            }
        }

        /// <summary>
        /// resumed.
        /// </summary>
        /// <param name="riid">as Guid.</param>
        /// <param name="pIDataObject">as IntPtr.</param>
        public virtual void resumed(ref Guid riid, IntPtr pIDataObject)
        {
            // Like suspended, this carries one data object, but it feeds taskResumedEventDelegate.
            Exception raisedException = null;

            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSTaskControlNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.shutdownCompleted");
                }

                // The same check as in suspended: only IPMSDataObjectGuid passes.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    object lDataObject =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                    pIDataObject, "CPMSDataObject");

                    // Only taskResumedEventDelegate is consulted here; the other four slots play
                    // no part in this callback.
                    lock (listenerLockObject)
                    {
                        // return if no delegate is available to notify receiver
                        if (null == taskResumedEventDelegate)
                        {
                            return;
                        }
                        else
                        {
                            // The handler receives only the wrapped data object; riid is not
                            // forwarded.
                            taskResumedEventDelegate(
                                (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)lDataObject);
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
                    "TaskControlComToDotnetListener:");
                    lExceptionMessage.Append(
                    " resumed() method");
                    // The message names resumed() so the logged and rethrown exception identifies
                    // this callback.
                    throw new
                    ArgumentException(lExceptionMessage.ToString());
                }
            }
            catch (Exception e)
            {
                // ParseException's result replaces the original exception, and that result is what
                // the caller receives.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    // raisedException is null here both on success and on the no-handler return.
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.shutdownCompleted",
                    raisedException);
                }
            }

            if (raisedException != null)
            {
                throw raisedException;
            }
        }

        /// <summary>
        /// taskStopped.
        /// </summary>
        /// <param name="riid">as Guid.</param>
        /// <param name="pIDataObject">as IntPtr.</param>
        public virtual void taskStopped(ref Guid riid, IntPtr pIDataObject)
        {
            // Feeds taskStoppedEventDelegate, following the same single-pointer path as suspended.
            Exception raisedException = null;

            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSTaskControlNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    // Entry and exit here use one shared label, so the pair can be matched in the
                    // log.
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.activated");
                }

                // A riid other than IPMSDataObjectGuid means the pointer is never wrapped and no
                // handler runs.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    object lDataObject =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                    pIDataObject, "CPMSDataObject");

                    // Consults only taskStoppedEventDelegate, so a listener with just suspended or
                    // resumed handlers attached returns here without notifying.
                    lock (listenerLockObject)
                    {
                        // return if no delegate is available to notify receiver
                        if (null == taskStoppedEventDelegate)
                        {
                            // No exception is raised when no handler is attached; the call simply
                            // completes.
                            return;
                        }
                        else
                        {
                            // Invoked synchronously on the calling thread while the lock is held,
                            // so a slow handler delays the return of this callback.
                            taskStoppedEventDelegate(
                                (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)lDataObject);
                        }
                    }
                }
                else
                {
                    // this will never come when Listener is registered properly
                    // though handling if occur at runtime
                    StringBuilder lExceptionMessage = new StringBuilder();
                    // The message is built piece by piece and names this class and taskStopped, so
                    // the rethrown exception identifies its source.
                    lExceptionMessage.Append(
                    "iid's doesn't match in ");
                    lExceptionMessage.Append(
                    "TaskControlComToDotnetListener:");
                    lExceptionMessage.Append(
                    " taskStopped() method");
                    throw new
                    ArgumentException(lExceptionMessage.ToString());
                }
            }
            catch (Exception e)
            {
                // Conversion happens before logging, so LogExit records the converted exception.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.activated",
                    raisedException);
                }
            }

            if (raisedException != null)
            {
                // On success the method returns normally; otherwise the caller sees the converted
                // failure here.
                throw raisedException;
            }
        }

        /// <summary>
        /// taskValidated.
        /// </summary>
        /// <param name="riid">as Guid.</param>
        /// <param name="pITaskObject">as IntPtr.</param>
        /// <param name="riid1">as Guid.</param>
        /// <param name="pIResultObject">as IntPtr.</param>
        public virtual void taskValidated(
            ref Guid riid, IntPtr pITaskObject, ref Guid riid1, 
            IntPtr pIResultObject)
        {
            // Receives a task object and a result object and feeds taskValidatedEventDelegate.
            Exception raisedException = null;

            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSTaskControlNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.deactivated");
                }

                // Both ids must be IPMSDataObjectGuid: riid describes pITaskObject and riid1
                // describes pIResultObject. If either differs, neither pointer is wrapped.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid) &&
                riid1.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    // Two separate factory calls run, task first and then result; if the first
                    // throws, the second pointer is not wrapped.
                    object lTaskObj =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                    pITaskObject, "CPMSDataObject");

                    // Uses the same CPMSDataObject hint as the task pointer, since both ids were
                    // checked against the data object id.
                    object lResultObj =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                    pIResultObject, "CPMSDataObject");

                    lock (listenerLockObject)
                    {
                        // return if no delegate is available to notify receiver
                        if (null == taskValidatedEventDelegate)
                        {
                            // Both wrappers already exist at this point, even though no handler
                            // will receive them.
                            return;
                        }
                        else
                        {
                            // The argument order is task, then result, matching the order of the
                            // pointers.
                            taskValidatedEventDelegate(
                                (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)lTaskObj,
                                (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)lResultObj);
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
                    "TaskControlComToDotnetListener:");
                    lExceptionMessage.Append(
                    " taskValidated() method");
                    throw new
                    ArgumentException(lExceptionMessage.ToString());
                }
            }
            catch (Exception e)
            {
                // A failure in either wrapper call, in a cast or in the handler ends up here.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.deactivated",
                    raisedException);
                }
            }

            if (raisedException != null)
            {
                // Rethrown only when the catch stored an exception; the no-handler path leaves it
                // null.
                throw raisedException;
            }
        }

        /// <summary>
        /// taskExecuted.
        /// </summary>
        /// <param name="riid">as Guid.</param>
        /// <param name="pITaskObject">as IntPtr.</param>
        /// <param name="riid1">as Guid.</param>
        /// <param name="pIResultObject">as IntPtr.</param>
        public virtual void taskExecuted(
            ref Guid riid, IntPtr pITaskObject, ref Guid riid1,
            IntPtr pIResultObject)
        {
            // Holds the converted exception until the exit has been logged.
            Exception raisedException = null;

            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSTaskControlNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.deactivated");
                }

                // The same pair of id checks as in taskValidated; the two callbacks differ only in
                // which delegate they invoke.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid) &&
                riid1.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    // Wrapping runs outside the lock, so only the delegate read and call are
                    // serialized by listenerLockObject.
                    object lTaskObj =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                    pITaskObject, "CPMSDataObject");

                    // Wrapped even if the handler is null, as with the task pointer above.
                    object lResultObj =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                    pIResultObject, "CPMSDataObject");

                    // Only taskExecutedEventDelegate is read, so a handler set on
                    // TaskValidatedEventDelegate does not see executed events.
                    lock (listenerLockObject)
                    {
                        // return if no delegate is available to notify receiver
                        if (null == taskExecutedEventDelegate)
                        {
                            // Returning inside try still logs the exit in finally, with no
                            // exception.
                            return;
                        }
                        else
                        {
                            // Both arguments are hard casts to IDataObject; the handler gets the
                            // task object first and the result object second.
                            taskExecutedEventDelegate(
                                (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)lTaskObj,
                                (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)lResultObj);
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
                    "TaskControlComToDotnetListener:");
                    lExceptionMessage.Append(
                    " taskExecuted() method");
                    // Caught below and rethrown in converted form, like every other failure in
                    // this method.
                    throw new
                    ArgumentException(lExceptionMessage.ToString());
                }
            }
            catch (Exception e)
            {
                // A wrapping failure, a cast failure, the id mismatch or an exception from the
                // handler all land here.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSTaskControlNotify.deactivated",
                    raisedException);
                }
            }

            if (raisedException != null)
            {
                // Rethrown only after finally has run and logged the exit.
                throw raisedException;
            }
        }
    }
}
