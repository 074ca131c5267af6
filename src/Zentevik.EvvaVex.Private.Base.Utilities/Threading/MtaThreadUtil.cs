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
        /// Runs the task on an MTA thread and returns when it has finished.
        /// </summary>
        public static void PerformTask(Task task)
        {
            if (InMTAThread())
            {
                task.Run();
                return;
            }

            Thread thread = new Thread(task.Run);
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
            thread.Join();
        }
    }
}
