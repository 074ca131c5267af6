/*
 * Declares a COM interface with no methods, known only by its GUID for casts and IID lookups.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Audit
{
    [ComImport, Guid("ff4bb902-c23e-a32d-0fc1-243dd415139d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSAuditTrail
    {
    }
}
