/*
 * Notifies a caller-assigned COMJobQueueEligibleJobEventHandler that a job queue has an eligible
 * job, passing each object as an interface GUID plus a pointer. AoptedEvent lazily builds the
 * JobQueueEligibleJobEventHandler bound to OnJobQueueEligibleJobAvailable, which forwards to
 * Notify. Notify obtains pointers for the queue and the job and calls every listener on its own,
 * so one failure does not stop the rest. It removes failing listeners from the field and releases
 * both pointers in finally. Entry and exit are logged under the IPMSPerformerEvents names when
 * that logging is enabled.
 */
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;
using System;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    public class JobQueueEligibleJobNotifyAdapter : MarshalByRefObject
    {
        private COMJobQueueEligibleJobEventHandler eligibleJobDelegate = null;

        public COMJobQueueEligibleJobEventHandler EligibleJobDelegate
        {
            get { return eligibleJobDelegate; }
            set { eligibleJobDelegate = value; }
        }

        private JobQueueEligibleJobEventHandler innerEvent = null;
        /// <summary>
        /// Use the name as spelled; it returns the same cached instance on every read after the
        /// first.
        /// </summary>
        public JobQueueEligibleJobEventHandler AoptedEvent
        {
            get
            {
                if (innerEvent == null)
                    innerEvent = new JobQueueEligibleJobEventHandler(OnJobQueueEligibleJobAvailable);

                return innerEvent;
            }
        }

        public void OnJobQueueEligibleJobAvailable(IJobQueue jobQueue, IJob job)
        {
            Notify(jobQueue, job);
        }

        private void Notify(object jobQueue, object job)
        {
            IntPtr piDataObject = IntPtr.Zero;
            IntPtr pJob = IntPtr.Zero;
            Exception comException = null;
            bool logCallEntryExit = ComUtils.EntryExitLogging("IPMSPerformerEvents");

            try
            {
                if (logCallEntryExit)
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name, "IPMSPerformerEvents.OnPerformerChanged");

                if (eligibleJobDelegate != null)
                {
                    // If either conversion throws, no listener is called, the outer catch parses
                    // the error, and both Release calls still run.
                    ComUtils.returnPureAsRequestedCOMInterface(jobQueue, ComUtils.IPMSJobQueueGuid, out piDataObject);

                    ComUtils.returnPureAsRequestedCOMInterface(job, ComUtils.IPMSJobGuid, out pJob);

                    // do manual invocation so that we can ignore and remove any listeners that fail
                    System.Delegate[] arrayDelegates = eligibleJobDelegate.GetInvocationList();
                    int count = 0;
                    for (int i = 0; i < arrayDelegates.Length; i++)
                    {
                        try
                        {
                            ((COMJobQueueEligibleJobEventHandler)arrayDelegates[i])(
                                ref ComUtils.IPMSJobQueueGuid, piDataObject, ref ComUtils.IPMSJobGuid, pJob);
                        }
                        catch (Exception)
                        {
                            // For example, with listeners A, B and C where B throws, B is removed
                            // from the field, C is still called, and count ends at 1.
                            eligibleJobDelegate -= (COMJobQueueEligibleJobEventHandler)arrayDelegates[i];
                            count++;
                        }
                    }
                    // The warning is written only when comNotification logging is on; otherwise
                    // removals leave no record here.
                    if (LogEvent.comNotification.isOn && count > 0)
                    {
                        string debugInfo = string.Format("Exception while notifying {0}; removed total {1} listeners from list", "OnJobQueueEligibleJobAvailable event", count);
                        Log.LogWarning(LogEvent.comNotification, debugInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors reaching here are parsed for LogExit only and are not rethrown to
                // whatever raised the event.
                comException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (logCallEntryExit)
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name, "IPMSPerformerEvents.OnPerformerChanged", comException);

                ComUtils.Release(piDataObject);
                ComUtils.Release(pJob);
            }
        }
    }
}
