/*
 * Declares a method-less service status interface and a notify contract whose one callback passes
 * the status object's IID, its pointer and an int status.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Service
{
    [ComImport, Guid("5426edd8-fe7c-80d0-1540-2dc28e33b5ac"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSServiceStatus
    {
    }

    [ComImport, Guid("c883292a-fdd0-dea6-0421-0cdc32c40886"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSServiceStatusNotify
    {
        void onServiceStatusChanged(ref Guid riid, IntPtr pIServiceStatusPtr, int status);
    }
}
