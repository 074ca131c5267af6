/*
 * Forwards job status changes from a COM event source to one .NET handler. The callback checks the
 * interface id, wraps the job pointer as a .NET job wrapper, and under the shared listener lock
 * passes it to the handler along with status, progress and completion. Logging, exception
 * conversion and rethrowing follow the same pattern as the other listeners.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    public class JobComToDotnetListener : ConnectionPointSinkSubscriber, IPMSJobNotify
    {
        private JobEventHandler jobEventDelegate;

        /// <summary>
        /// The ref Guid is read once and passed by value to the base subscriber.
        /// </summary>
        public JobComToDotnetListener(Object aComObject, ref Guid theRiid) : base(aComObject, theRiid) { }

        public JobEventHandler JobEventDelegate
        {
            get { return jobEventDelegate; }
            set { jobEventDelegate = value; }
        }

        /// <summary>
        /// True only when the job handler is null.
        /// </summary>
        public override bool CanUnadvise()
        {
            bool canUnadvise = false;
            if (jobEventDelegate == null)
            {
                canUnadvise = true;
            }
            return canUnadvise;
        }

        /// <summary>
        /// Status is cast straight to JobStatus; an int with no matching enum member still converts
        /// and reaches the handler. Progress and completion are forwarded unchanged.
        /// </summary>
        public virtual void onJobChanged(ref Guid riid, IntPtr pIJobPtr, int status,
            int progress, int completion) 
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSPerformerNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSPerformerNotify.onPerformerChanged");
                }

                // Only the job interface id is accepted; any other id skips wrapping and delivery.
                if (riid.Equals(ComUtils.IPMSJobGuid))
                {
                    // The job wrapper is created before the lock and even when no handler is set.
                    object jobObject = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pIJobPtr,
                        "CPMSJob");
                    lock (listenerLockObject)
                    {
                        if (jobEventDelegate != null)
                            jobEventDelegate((IJob)jobObject, (JobStatus)status, progress, completion);
                    }
                }
                else
                {
                    // The thrown ArgumentException is caught by the catch block below. It is
                    // converted, passed to the exit log and rethrown after the finally block.
                    var sb = new System.Text.StringBuilder();
                    sb.Append("iid's doesn't match in ");
                    sb.Append("JobComToDotnetListener:");
                    sb.Append(" onJobChanged() method");
                    throw new ArgumentException(sb.ToString());
                }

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
                     "IPMSPerformerNotify.onPerformerChanged", mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }
    }
}
