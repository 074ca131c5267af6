/*
 * Declares two method-less interactive interfaces and one notify contract for user progress.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job
{
    [ComImport, Guid("467df812-be53-93a6-9e45-113b30341ed0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSInteractive
    {
    }

    [ComImport, Guid("8e238ba3-350d-e973-7b8b-53a79a1073bf"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSInteractiveJobUpdate
    {
    }

    [ComImport, Guid("82278b67-241d-af4e-b766-a56423750edd"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSUserProgressNotify
    {
        /// <summary>
        /// userProgress is a float, unlike the int progress in the job and performer callbacks. It
        /// is marshaled as a 4-byte COM float, alongside the event source's IID and pointer.
        /// </summary>
        void onUserProgress(ref Guid riid, IntPtr eventSourcePtr, float userProgress);
    }
}
