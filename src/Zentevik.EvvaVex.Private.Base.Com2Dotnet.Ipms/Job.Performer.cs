/*
 * Declares performer and factory interfaces with no methods, and two notify contracts: one for
 * status and one for progress. Each callback names the performer by an IID and a raw pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Performer
{
    [ComImport, Guid("c120ec69-6588-a403-6e36-617be8bf609f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSPerformer
    {
    }

    [ComImport, Guid("ad63264e-59e6-1db2-a011-dad58ef91308"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSPerformerFactory
    {
    }

    [ComImport, Guid("ef2e7b1a-99b4-b953-4c88-99fa13ac8f7d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSPerformerNotify
    {
        void onPerformerChanged(ref Guid riid, IntPtr pIPerformer, int status, int hanging);
    }

    [ComImport, Guid("180bea1b-ea63-2745-d083-5ce0abd6ff69"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSPerformerProgressNotify
    {
        /// <summary>
        /// Two IID-and-pointer pairs: riid with pIPerformer and riid2 with pIDataObject. progress
        /// is read against completion.
        /// </summary>
        void onPerformerProgressChanged(ref Guid riid, IntPtr pIPerformer, int progress, int completion, ref Guid riid2, IntPtr pIDataObject);
    }
}
