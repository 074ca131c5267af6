/*
 * Declares one method-less COM interface whose GUID serves only as an IID for casts and lookups.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Convert
{
    [ComImport, Guid("c1e4475a-2638-f51b-7f9f-2182c9ea3509"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataObjectConversion
    {
    }
}
