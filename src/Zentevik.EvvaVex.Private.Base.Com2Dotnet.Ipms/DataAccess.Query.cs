/*
 * Declares four method-less COM interfaces for queries, expressions and sort attributes. With no
 * members, nothing can be called through them; they only let code check or hold an object by IID,
 * using a cast or typeof(...).GUID.
 */
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.Query
{
    [ComImport, Guid("52ab0894-9984-e803-0112-86103e37d70e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataQuery
    {
    }

    [ComImport, Guid("16a1d00d-8168-b3ca-38c0-bffe7897aa2b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataQueryExpression
    {
    }

    [ComImport, Guid("b772fec7-eb46-797f-b482-1a5fb379a942"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataQueryExpressionFactory
    {
    }

    [ComImport, Guid("81390624-76e7-8a0b-07ac-57e912ea82aa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataSortAttribute
    {
    }
}
