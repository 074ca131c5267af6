/*
 * Declares six method-less COM interfaces for type definitions and data dictionaries. Each only
 * gives an IID under a .NET name, so code can test a COM object with a cast, which issues
 * QueryInterface for that GUID.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.InformationModels
{
    /// <summary>
    /// Casting to this interface throws InvalidCastException when the COM object does not answer
    /// its IID.
    /// </summary>
    [ComImport, Guid("d29448c0-6092-a20e-3edc-f5a9fc70f8c5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataObjectTypeDefinition
    {
    }

    [ComImport, Guid("e3c70ef6-d1f5-c77e-d7f9-fe31e528659b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataAttributeDefinition
    {
    }

    [ComImport, Guid("cf663106-e36a-2bdf-5698-e2b7f7cf7eb2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataDictionary
    {
    }

    [ComImport, Guid("e4faa078-7691-aa53-77a4-c3ae4b8bfeb9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataDictionaryFactory
    {
    }

    [ComImport, Guid("9c3207a8-732b-f295-298f-cdd6cd153ccb"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSGetDataDictionary
    {
    }

    [ComImport, Guid("db44b8aa-5638-b9ba-3375-78069419acee"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataObjectDictionaryAccess
    {
    }
}
