/*
 * Passes job change notifications, carrying the job, its status, progress and completion values,
 * to a caller-assigned COMJobEventHandler. AdoptedEvent lazily builds a JobEventHandler bound to
 * OnJobChanged, which casts the JobStatus to its int value and calls Notify. Notify obtains one
 * job pointer for all listeners and calls each listener separately. It removes any listener that
 * throws directly from the field, and releases the pointer in finally.
 */
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;
using System;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    public class JobNotifyAdapter : MarshalByRefObject
    {
        private COMJobEventHandler valueChangedDelegate = null;

        public COMJobEventHandler ValueChangedDelegate
        {
            get { return valueChangedDelegate; }
            set { valueChangedDelegate = value; }
        }

        private JobEventHandler innerEventDelegate = null;
        public JobEventHandler AdoptedEvent
        {
            get
            {
                if (innerEventDelegate == null)
                    innerEventDelegate = new JobEventHandler(OnJobChanged);

                return innerEventDelegate;
            }
        }

        /// <summary>
        /// The status reaches listeners as the enum's underlying integer; progress and completion
        /// pass through unchanged.
        /// </summary>
        public void OnJobChanged(IJob job, JobStatus status, int progress, int completion)
        {
            Notify(job, (int) status, progress, completion);
        }

        private void Notify(object job, int status, int progress, int completion)
        {
            IntPtr iJob = IntPtr.Zero;
            Exception comException = null;
            bool logCallEntryExit = ComUtils.EntryExitLogging("IPMSPerformerEvents");

            try
            {
                if (logCallEntryExit)
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name, "IPMSPerformerEvents.OnPerformerChanged");

                if (valueChangedDelegate != null)
                {
                    // The pointer is obtained once, before the loop, so every listener receives
                    // the same pointer, and it is released once in finally after all calls.
                    ComUtils.returnPureAsRequestedCOMInterface(job, ComUtils.IPMSJobGuid, out iJob);

                    // do manual invocation so that we can ignore and remove any listeners that fail
                    System.Delegate[] arrayDelegates = valueChangedDelegate.GetInvocationList();
                    // GetInvocationList is a snapshot, so removing entries from the field inside
                    // the loop does not change which listeners this call reaches.
                    int count = 0;
                    for (int i = 0; i < arrayDelegates.Length; i++)
                    {
                        try
                        {
                            ((COMJobEventHandler)arrayDelegates[i])(ref ComUtils.IPMSJobGuid, iJob, status, progress, completion);
                        }
                        catch (Exception)
                        {
                            // The removal is written to the field directly, so a listener that
                            // throws once receives no later job notifications.
                            valueChangedDelegate -= (COMJobEventHandler)arrayDelegates[i];
                            count++;
                        }
                    }
                    if (LogEvent.comNotification.isOn && count > 0)
                    {
                        string debugInfo = string.Format("Exception while notifying {0}; removed total {1} listeners from list", "OnJobChanged event", count);
                        Log.LogWarning(LogEvent.comNotification, debugInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                comException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (logCallEntryExit)
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name, "IPMSPerformerEvents.OnPerformerChanged", comException);

                ComUtils.Release(iJob);
            }
        }
    }
}
