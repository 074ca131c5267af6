/*
 * Declares a method-less logging COM interface, present only to supply its IID.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.log
{
    [ComImport, Guid("6eaa6a19-1b21-f90c-ecf8-55edf7ccd10a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSLogging
    {
    }
}
