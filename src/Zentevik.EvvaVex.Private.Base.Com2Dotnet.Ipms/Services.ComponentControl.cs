/*
 * Declares component and task control notify contracts and no other interfaces. Most callbacks
 * pass one IID-and-pointer pair; the task validation and execution callbacks pass two.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Services.ComponentControl
{
    [ComImport, Guid("c5a8a238-1e1d-f284-9a1f-e5602eecb9df"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSComponentControlNotify
    {
        void initialized(ref Guid riid, IntPtr pIDataObject);

        void shutdownCompleted(ref Guid riid, IntPtr pIDataObject);

        void activated(ref Guid riid, IntPtr pIDataObject);

        void deactivated(ref Guid riid, IntPtr pIDataObject);
    }

    /// <summary>
    /// This is a separate interface with one slot, so componentExited has its own IID and vtable
    /// rather than a fifth slot in IPMSComponentControlNotify.
    /// </summary>
    [ComImport, Guid("faf60c7a-8828-d6b8-4116-8d4e109b0fbd"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSComponentControlNotifyEx
    {
        void componentExited(ref Guid riid, IntPtr pIDataObject);
    }

    [ComImport, Guid("a94c36f2-799c-16e4-4cf4-bd6fa03423c6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSTaskControlNotify
    {
        void suspended(ref Guid riid, IntPtr pIDataObject);

        void resumed(ref Guid riid, IntPtr pIDataObject);

        void taskStopped(ref Guid riid, IntPtr pIDataObject);

        /// <summary>
        /// riid goes with the task pointer and riid1 with the result pointer. A receiver checks
        /// each IID before converting its pointer.
        /// </summary>
        void taskValidated(ref Guid riid, IntPtr pITaskObject, ref Guid riid1, IntPtr pIResultObject);

        void taskExecuted(ref Guid riid, IntPtr pITaskObject, ref Guid riid1, IntPtr pIResultObject);
    }
}
