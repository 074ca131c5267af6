/*
 * Declares two method-less COM interfaces. Each is just a GUID under a .NET name, usable for
 * QueryInterface casts and typeof(...).GUID lookups.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.Bulk
{
    [ComImport, Guid("e138b0c1-57a5-13cb-2214-087745665a8d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSBulkData
    {
    }

    [ComImport, Guid("b552574d-d521-8578-353b-1f3681d3eb29"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSBulkDataCluster
    {
    }
}
