/*
 * Declares the repository, connection, sink and source COM interfaces, all without methods, plus
 * two notify contracts whose callbacks carry ROIDs as string arrays. The empty interfaces only
 * supply IIDs. The notify interfaces fix slot order, so created, updated and deleted must keep
 * their positions.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.Repository
{
    [ComImport, Guid("b665ff07-6b5e-efc7-a59a-add800a3bb36"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataRepository
    {
    }

    [ComImport, Guid("f166250b-ab2f-c385-9d3b-814113fc1b29"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataRepositoryConnection
    {
    }

    [ComImport, Guid("0f6d9813-684c-48b8-76d5-2b74d0e56159"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataRepositoryFactory
    {
    }

    [ComImport, Guid("6bf58cf3-1441-00bc-b14e-dcdad5854e40"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataRepositoryObjectTypeNotify
    {
    }

    [ComImport, Guid("e708d5f1-4ed1-ac42-9c54-e736cda1575e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataSink
    {
    }

    [ComImport, Guid("bc659dc7-caa1-921a-c153-dd368a727966"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataSinkConnection
    {
    }

    [ComImport, Guid("16c48e04-ff61-16a4-8725-fae21331039b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataSource
    {
    }

    [ComImport, Guid("4a65b02a-751e-1288-d7ab-3c57b51e77c8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataSourceConnection
    {
    }

    /// <summary>
    /// Each callback passes the count n separately from the pROIDs array. For example, a batch of
    /// three ROIDs would arrive as n = 3 with a three-element array.
    /// </summary>
    [ComImport, Guid("f596a3f4-fcca-ca5f-f7bd-94c48289d64b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataRepositoryNotify
    {
        void onDataCreated(int n, string[] pROIDs);

        void onDataUpdated(int n, string[] pROIDs);

        void onDataDeleted(int n, string[] pROIDs);
    }

    [ComImport, Guid("c5ceada3-bcc3-e28d-f26b-c3b15ddffea4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataChildrenNotify
    {
        /// <summary>
        /// The parent ROID comes first, then the count and the array of child ROIDs. For example,
        /// two children of one parent would arrive as parentROID, n = 2 and a two-element array.
        /// </summary>
        void onDataChildrenCreated(string parentROID, int n, string[] pChildrenROIDS);

        void onDataChildrenUpdated(string parentROID, int n, string[] pChildrenROIDS);

        void onDataChildrenDeleted(string parentROID, int n, string[] pChildrenROIDS);
    }
}
