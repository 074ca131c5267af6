using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Threading
{
    /// <summary>
    /// Runs tasks on a thread of the multi threaded apartment.
    /// </summary>
    public static class MtaThreadUtil
    {
        /// <summary>
        /// True when the current thread is in the multi threaded apartment.
        /// </summary>
        public static bool InMTAThread()
        {
            return Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA;
        }

        /// <summary>
        /// Runs the task on an MTA thread and returns when it has finished; an exception of the task is thrown on.
        /// </summary>
        public static void PerformTask(Task task)
        {
            // Already in the MTA: run inline, so no extra thread is made.
            if (InMTAThread())
            {
                task.Run();
                return;
            }

            // Unhandled on the new thread, an exception would end the process; it is captured and
            // rethrown after Join, keeping its stack trace.
            ExceptionDispatchInfo failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    task.Run();
                }
                catch (Exception e)
                {
                    failure = ExceptionDispatchInfo.Capture(e);
                }
            });
            // Must precede Start; a started thread cannot change apartment.
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                failure.Throw();
            }
        }
    }
}
