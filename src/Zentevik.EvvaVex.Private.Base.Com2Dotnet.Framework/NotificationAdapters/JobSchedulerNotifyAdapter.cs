/*
 * Forwards job scheduler changes that carry a disabled flag to one caller-assigned
 * COMJobSchedulerEventHandler. The scheduler is passed as an interface GUID plus a pointer, and
 * the flag as an int. AdoptedEvent lazily builds the JobSchedulerEventHandler bound to
 * OnJobSchedulerChanged, which converts the bool and calls Notify.
 */
using Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler;
using System;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    public class JobSchedulerNotifyAdapter : MarshalByRefObject
    {
        private COMJobSchedulerEventHandler valueChangedDelegate = null;

        public COMJobSchedulerEventHandler JobSchedulerChangedDelegate
        {
            get { return valueChangedDelegate; }
            set { valueChangedDelegate = value; }
        }
        private JobSchedulerEventHandler innerEvent = null;

        public JobSchedulerEventHandler AdoptedEvent
        {
            get
            {
                if (innerEvent == null)
                    innerEvent = new JobSchedulerEventHandler(OnJobSchedulerChanged);

                return innerEvent;
            }
        }

        public void OnJobSchedulerChanged(IJobScheduler jobScheduler, bool disabled)
        {
            // For example, disabled true becomes 1 and false becomes 0 for the int-typed delegate
            // parameter.
            Int32 intInfo = (disabled) ? 1 : 0;
            Notify(jobScheduler, intInfo);
        }

        private void Notify(object jobScheduler, int disabled)
        {
            IntPtr pJobScheduler = IntPtr.Zero;
            Exception comException = null;
            bool logCallEntryExit = ComUtils.EntryExitLogging("IPMSJobSchedulerChangedListener");

            try
            {
                if (logCallEntryExit)
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name, "IPMSJobSchedulerChangedListener.OnJobSchedulerChanged");

                // With no delegate set, the scheduler is not converted and pJobScheduler stays
                // IntPtr.Zero for the Release in finally.
                if (valueChangedDelegate != null)
                {
                    ComUtils.returnPureAsRequestedCOMInterface(jobScheduler, ComUtils.IPMSJobSchedulerGuid, out pJobScheduler);

                    // The chain is invoked as a whole. A throw from any listener ends the call, is
                    // parsed for LogExit only and is not rethrown, and the pointer is still
                    // released in finally.
                    valueChangedDelegate(ref ComUtils.IPMSJobSchedulerGuid, pJobScheduler, disabled);
                }
            }
            catch (Exception ex)
            {
                comException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (logCallEntryExit)
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name, "IPMSJobSchedulerChangedListener.OnJobSchedulerChanged", comException);

                ComUtils.Release(pJobScheduler);
            }
        }
    }
}
