/*
 * Bridges three job queue events to caller-assigned delegates. Job added and job removed go to
 * COMJobQueueJobEventHandler delegates, and queue status changes go to a
 * COMJobQueueStatusEventHandler. The three Adopted properties lazily create handlers bound to
 * OnJobQueueJobAdded, OnJobQueueJobRemoved and OnJobQueueStatusChanged. The two job events share
 * one Notify overload, selected by a bool, which converts the queue and job into pointers, calls
 * each listener separately and drops any listener that throws. Status changes use a second
 * overload that calls the status delegate as one chain. Both overloads release the pointers they
 * obtained in finally and never rethrow.
 */
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;
using System;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    public class JobQueueNotifyAdapter : MarshalByRefObject
    {
        /// <summary>
        /// Added and removed share a delegate type but are separate chains, so a listener dropped
        /// from one stays in the other.
        /// </summary>
        private COMJobQueueJobEventHandler jobQueueJobAddedDelegate = null;
        private COMJobQueueJobEventHandler jobQueueJobRemovedDelegate = null;
        private COMJobQueueStatusEventHandler jobQueueStatusDelegate = null;

        public COMJobQueueJobEventHandler JobQueueJobAddedDelegate
        {
            get { return jobQueueJobAddedDelegate; }
            set { jobQueueJobAddedDelegate = value; }
        }

        public COMJobQueueJobEventHandler JobQueueJobRemovedDelegate
        {
            get { return jobQueueJobRemovedDelegate; }
            set { jobQueueJobRemovedDelegate = value; }
        }

        public COMJobQueueStatusEventHandler JobQueueStatusDelegate
        {
            get { return jobQueueStatusDelegate; }
            set { jobQueueStatusDelegate = value; }
        }

        /// <summary>
        /// The EventHandler to Add COBRA listners to. The InvocationList of this class will link to the COM provided
        /// ..Delegate properties this class exposes.
        /// </summary>
        private JobQueueEventHandler innerJobAddedEventHandler = null;
        private JobQueueEventHandler innerJobRemovedEventhandler = null;
        private JobQueueStatusEventHandler innerStatusEventHandler = null;
        /// <summary>
        /// Each Adopted property builds its handler on first read and then returns the cached
        /// instance.
        /// </summary>
        public JobQueueEventHandler AdoptedJobAddedEvent
        {
            get
            {
                if (innerJobAddedEventHandler == null)
                    innerJobAddedEventHandler = new JobQueueEventHandler(OnJobQueueJobAdded);

                return innerJobAddedEventHandler;
            }
        }

        public JobQueueEventHandler AdoptedJobRemovedEvent
        {
            get
            {
                if (innerJobRemovedEventhandler == null)
                    innerJobRemovedEventhandler = new JobQueueEventHandler(OnJobQueueJobRemoved);

                return innerJobRemovedEventhandler;
            }
        }

        public JobQueueStatusEventHandler AdoptedJobStatusEvent
        {
            get
            {
                if (innerStatusEventHandler == null)
                    innerStatusEventHandler = new JobQueueStatusEventHandler(OnJobQueueStatusChanged);

                return innerStatusEventHandler;
            }
        }

        /// <summary>
        /// Called by the inner JobQueueStatusEventHandler to notify our ..Delegate properties
        /// </summary>
        public void OnJobQueueStatusChanged(IJobQueue jobQueue, bool disabled)
        {
            // For example, disabled true is passed on as 1 and false as 0. The int overload of
            // Notify is chosen because the second argument is an Int32.
            Int32 intInfo = (disabled) ? 1 : 0;
            Notify(jobQueue, intInfo);
        }

        /// <summary>
        /// Called by the inner JobQueueEventHandler to notify our ..Delegate properties
        /// </summary>
        public void OnJobQueueJobAdded(IJobQueue jobQueue, IJob job)
        {
            // Passing true routes Notify to the added chain and the Added log name;
            // OnJobQueueJobRemoved passes false.
            Notify(jobQueue, job, true);
        }

        /// <summary>
        /// Called by the inner JobQueueEventHandler to notify our ..Delegate properties
        /// </summary>
        public void OnJobQueueJobRemoved(IJobQueue jobQueue, IJob job)
        {
            Notify(jobQueue, job, false);
        }

        /// <summary>
        /// Unlike the status overload, this one converts the queue and job before checking for
        /// listeners, so both conversions and both releases happen on every call.
        /// </summary>
        private void Notify(object jobQueue, object job, bool bAdded)
        {
            IntPtr pJobQueue = IntPtr.Zero;
            IntPtr jobPointer = IntPtr.Zero;
            Exception comException = null;
            bool logCallEntryExit = ComUtils.EntryExitLogging("IPMSJobQueueNotify");

            try
            {
                if (logCallEntryExit)
                    ComUtils.LogEntry(GetType().Assembly.FullName,
                        GetType().Name, "JobQueueNotifyAdapter.JobQueueJob" + ((bAdded) ? "Added" : "Removed"));

                // If either conversion throws, no listener is called, and the Release calls in
                // finally still run for both variables.
                ComUtils.returnPureAsRequestedCOMInterface(jobQueue, ComUtils.IPMSJobQueueGuid, out pJobQueue);
                ComUtils.returnPureAsRequestedCOMInterface(job, ComUtils.IPMSJobGuid, out jobPointer);

                System.Delegate[] arrayDelegates = null;

                if (bAdded)
                {
                    if (jobQueueJobAddedDelegate != null)
                    {
                        arrayDelegates = jobQueueJobAddedDelegate.GetInvocationList();

                        // The count is written through LogInfoAlways under COMCALLSSTATISTICS and
                        // is not gated by comNotification like the failure messages below.
                        Log.LogInfoAlways(LogEvent.COMCALLSSTATISTICS, "Number of registered delgates for Job added events" + arrayDelegates.Length);

                        // The array is a snapshot, so removing a listener from the field inside
                        // the loop does not skip or repeat entries. The same queue and job
                        // pointers go to every listener.
                        for (int i = 0; i < arrayDelegates.Length; ++i)
                        {
                            //Loop through delegates as each one may be registered from a different client application
                            //this prevents one application's misbehaviour effecting all subscribers
                            try
                            {
                                ((COMJobQueueJobEventHandler)arrayDelegates[i])(
                                    ref ComUtils.IPMSJobQueueGuid, pJobQueue, ref ComUtils.IPMSJobGuid, jobPointer);
                            }
                            catch (System.Exception ex)
                            {
                                //unstable invocations must be removed to prevent it breaking all invocations in the future when it's called
                                jobQueueJobAddedDelegate -= (COMJobQueueJobEventHandler)arrayDelegates[i];

                                // The message carries the listener's index in the snapshot and the
                                // exception; no total count is logged in this adapter.
                                if (LogEvent.comNotification.isOn)
                                {
                                    Log.LogInfo(LogEvent.comNotification,
                                        "Exception while calling Job added delegate " + i, ex);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Mirrors the added branch with the removed chain and its own log text. A
                    // listener failing here is dropped only from jobQueueJobRemovedDelegate.
                    if (jobQueueJobRemovedDelegate != null)
                    {
                        arrayDelegates = jobQueueJobRemovedDelegate.GetInvocationList();
                        Log.LogInfoAlways(LogEvent.COMCALLSSTATISTICS,
                            "Number of registered delgates for Job removed events " + arrayDelegates.Length);

                        for (int i = 0; i < arrayDelegates.Length; ++i)
                        {
                            //Loop through delegates as each one may be registered from a different client application
                            //this prevents one application's misbehaviour effecting all subscribers
                            try
                            {
                                ((COMJobQueueJobEventHandler)arrayDelegates[i])(
                                    ref ComUtils.IPMSJobQueueGuid, pJobQueue, ref ComUtils.IPMSJobGuid, jobPointer);
                            }
                            catch (System.Exception ex)
                            {
                                //unstable invocations must be removed to prevent it breaking all invocations in the future when it's called
                                jobQueueJobRemovedDelegate -= (COMJobQueueJobEventHandler)arrayDelegates[i];

                                if (LogEvent.comNotification.isOn)
                                {
                                    Log.LogInfo(LogEvent.comNotification,
                                        "Exception while calling Job removed delegate " + i, ex);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches conversion and logging failures, since listener failures are already
                // handled per listener above. The parsed exception goes only to LogExit.
                comException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (logCallEntryExit)
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name,
                        "JobQueueNotifyAdapter.JobQueueJob" + ((bAdded) ? "Added" : "Removed"), comException);

                ComUtils.Release(pJobQueue);
                ComUtils.Release(jobPointer);
            }
        }

        /// <summary>
        /// The status overload logs under the IPMSPerformerEvents names and converts the queue only
        /// when a status listener is assigned.
        /// </summary>
        private void Notify(object jobQueue, int disabled)
        {
            IntPtr pJobQueue = IntPtr.Zero;
            Exception comException = null;
            bool logCallEntryExit = ComUtils.EntryExitLogging("IPMSPerformerEvents");

            try
            {
                if (logCallEntryExit)
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name, "IPMSPerformerEvents.OnPerformerChanged");

                if (jobQueueStatusDelegate != null)
                {
                    ComUtils.returnPureAsRequestedCOMInterface(jobQueue, ComUtils.IPMSJobQueueGuid, out pJobQueue);

                    // The chain is called as one, so a throw from any status listener stops the
                    // later ones, removes nothing, and ends in the outer catch.
                    jobQueueStatusDelegate(ref ComUtils.IPMSJobQueueGuid, pJobQueue, disabled);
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

                ComUtils.Release(pJobQueue);
            }
        }
    }
}
