/*
 * Declares one method-less COM interface, usable only as an IID for casts and lookups.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Services.ObjectBroker
{
    [ComImport, Guid("87839157-7231-afd6-867e-9b0a89c64c74"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSObjectBroker
    {
    }
}
