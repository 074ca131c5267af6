/*
 * Declares three method-less COM interfaces for image processing and print preview. Each gives
 * only an IID, checked by casting a COM object to it.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Process
{
    [ComImport, Guid("0b5ca2b6-d81f-6e18-68d0-c2cca328278a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSProcessSFImage
    {
    }

    [ComImport, Guid("acddbea5-9391-e43f-0ec9-2c0560bb52db"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSProcessMFImage
    {
    }

    [ComImport, Guid("256a5c39-ac75-2b52-0b5d-46a2eaf33afa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSPrintPreviewProcessor
    {
    }
}
