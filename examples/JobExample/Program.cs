/*
 * Runs one job notification through the interop framework in each direction. First, a listener is
 * attached to a COM job. Two events fired on that job reach a .NET delegate with the job already
 * wrapped. A direct call with the wrong IID shows the error path, and then the listener is
 * detached. Second, an adapter hands a .NET job to a delegate as a raw COM pointer, and the
 * delegate unwraps it again.
 */
using System;
using System.Runtime.InteropServices;
using ComStubs;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;

namespace JobExample
{
    /// <summary>
    /// A job of the caller's own, as a .NET component has it.
    /// </summary>
    public class PrintJob : IJob
    {
    }

    public static class Program
    {
        public static void Main()
        {
            // COM -> .NET: a COM job (stand-in) notifies a .NET delegate through its connection point.
            JobStub comJob = new JobStub(ComUtils.IPMSJobNotifyGuid);
            // The listener is built from the COM job and the notify IID. It stays attached to that
            // job until Unadvise below, which is why SinkCount is read only after that call.
            JobComToDotnetListener listener = new JobComToDotnetListener(comJob, ref ComUtils.IPMSJobNotifyGuid);
            listener.JobEventDelegate = (job, status, progress, completion) =>
                Console.WriteLine("COM -> .NET: {0} (wraps the COM job: {1}) status {2}, progress {3}/{4}",
                    job.GetType().Name, ((IDotnetWrapper)job).GetExternalCOMObject() == comJob, (int)status, progress, completion);
            // Every event passes jobPointer.Pointer, so all of them sit inside this using block,
            // before the InterfacePointer is disposed. The job IID goes with each pointer so the
            // receiver knows which interface it points to.
            using (InterfacePointer jobPointer = new InterfacePointer(comJob, ComUtils.IPMSJobGuid))
            {
                comJob.Fire<IPMSJobNotify>(sink => sink.onJobChanged(ref ComUtils.IPMSJobGuid, jobPointer.Pointer, 1, 25, 100));
                comJob.Fire<IPMSJobNotify>(sink => sink.onJobChanged(ref ComUtils.IPMSJobGuid, jobPointer.Pointer, 2, 100, 100));

                // One error the framework checks: a notification with the wrong IID.
                try
                {
                    // Calls the listener itself rather than going through the job, and pairs the
                    // job pointer with the queue IID. The catch below expects the COMException
                    // this mismatch produces.
                    listener.onJobChanged(ref ComUtils.IPMSJobQueueGuid, jobPointer.Pointer, 3, 0, 100);
                }
                catch (COMException e)
                {
                    Console.WriteLine("Wrong IID: {0} 0x{1:X8}: {2}", e.GetType().Name, e.ErrorCode, e.Message);
                }
            }
            listener.Unadvise();
            Console.WriteLine("Listener unadvised, advised sinks left: {0}", comJob.SinkCount(ComUtils.IPMSJobNotifyGuid));

            // .NET -> COM: a .NET job's event reaches a COM delegate as an IPMSJob pointer.
            PrintJob dotnetJob = new PrintJob();
            JobNotifyAdapter adapter = new JobNotifyAdapter();
            adapter.ValueChangedDelegate = (ref Guid iid, IntPtr job, int status, int progress, int completion) =>
            {
                object wrapper = Marshal.GetObjectForIUnknown(job);
                Console.WriteLine(".NET -> COM: IID {0} (IPMSJob: {1}), {2} of the .NET job: {3}, status {4}, progress {5}/{6}",
                    iid, iid == typeof(IPMSJob).GUID, wrapper.GetType().Name,
                    ((IComWrapper)wrapper).PureDotnetObject == dotnetJob, status, progress, completion);
            };
            // Status 1 is cast straight to JobStatus. Progress 50 of completion 100 reaches the
            // delegate above as plain ints, together with the IID and pointer.
            adapter.AdoptedEvent(dotnetJob, (JobStatus)1, 50, 100);
        }
    }
}
