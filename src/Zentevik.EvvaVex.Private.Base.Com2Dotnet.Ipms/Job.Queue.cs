/*
 * Declares the job and job-queue interfaces and their notify contracts. IPMSJobNotify is the
 * interface the job example listens on and fires. The method-less IPMSJob still matters, because
 * its GUID is what typeof(IPMSJob).GUID returns when the example checks the IID its adapter
 * delegate receives.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue
{
    [ComImport, Guid("936cd230-209d-42c1-94c2-b1f509c5da71"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSJob
    {
    }

    [ComImport, Guid("ca51227f-7675-8e2a-9ef7-ee3a60b650c3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSJobQueue
    {
    }

    [ComImport, Guid("9767e613-ded6-4eda-a98d-ace77c3749b9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSJobNotify
    {
        /// <summary>
        /// The job example first sends status 1, progress 25, completion 100. riid must be the job
        /// IID; the example's direct call with the queue IID ends in a COMException.
        /// </summary>
        void onJobChanged(ref Guid riid, IntPtr pIJobPtr, int status, int progress, int completion);
    }

    [ComImport, Guid("64b0c670-2a13-9dac-32fd-277e87c621aa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSJobQueueNotify
    {
        void onJobQueueStatusChanged(ref Guid riid, IntPtr pIJobQueuePtr, int disabled);

        /// <summary>
        /// Added and removed carry both the queue and the job, each with its own IID.
        /// </summary>
        void onJobQueueJobAdded(ref Guid riid1, IntPtr pIJobQueuePtr, ref Guid riid2, IntPtr pIJobPtr);

        void onJobQueueJobRemoved(ref Guid riid1, IntPtr pIJobQueuePtr, ref Guid riid2, IntPtr pIJobPtr);
    }

    [ComImport, Guid("42053878-f1f3-a00b-2a2a-636562a5b5c2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSJobQueueEligibleJobNotify
    {
        void onJobQueueEligibleJobAvailable(ref Guid riid1, IntPtr pIJobQueuePtr, ref Guid riid2, IntPtr pIJobPtr);
    }
}
