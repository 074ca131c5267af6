/*
 * Declares three method-less COM interfaces for collections, enumerators and streams. Casting a
 * COM object to one only issues QueryInterface for its GUID.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Utilities
{
    [ComImport, Guid("7028d715-1185-4236-a728-89b49ea8d7bc"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSOrderedCollection
    {
    }

    [ComImport, Guid("ad924d2d-122d-e46b-17dd-fd7a95224687"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSEnumerator
    {
    }

    [ComImport, Guid("553eb9fe-299c-bd99-48ae-36d1f48cfd8f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSSequentialStream
    {
    }
}
