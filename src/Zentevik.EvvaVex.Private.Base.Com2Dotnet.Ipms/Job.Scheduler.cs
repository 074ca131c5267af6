/*
 * Declares a method-less scheduler interface and its notify contract, whose single callback
 * reports the scheduler's IID, its pointer and an int disabled value.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Scheduler
{
    [ComImport, Guid("46d9f6d8-e33d-05e3-e8ac-09657d7ab4b2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSJobScheduler
    {
    }

    [ComImport, Guid("f37c5b44-3002-278d-477d-0cb512cc59ee"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSJobSchedulerNotify
    {
        void onJobSchedulerChanged(ref Guid riid, IntPtr pIJobSchedulerPtr, int disabled);
    }
}
