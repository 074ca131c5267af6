/*
 * Maps the data-object COM interfaces into .NET by GUID, so interface pointers can be cast to them
 * and their IIDs read with typeof(...).GUID. Most declare no methods and act only as type tags;
 * the notify interfaces at the end are callback contracts that sinks implement. Each is
 * InterfaceIsIUnknown, so its methods take vtable slots in declaration order after the three
 * IUnknown slots, and members must not be reordered or inserted. Without PreserveSig, each void
 * method stands for an HRESULT-returning COM method, and a failing HRESULT surfaces as a
 * COMException.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject
{
    [ComImport, Guid("99fe027b-60a4-f67c-b92f-01d06f9bc18b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataObject
    {
    }

    [ComImport, Guid("797c0ac5-6fcf-f041-84e9-a6c2441f6ca3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataObjectFactory
    {
    }

    [ComImport, Guid("27237282-8e04-43ee-1eb2-ec23a9d38d70"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataAttribute
    {
    }

    [ComImport, Guid("10471aa2-45d3-44b1-a121-219da423837e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataAttributeValue
    {
    }

    [ComImport, Guid("a66e1c3e-d289-d779-b34f-06637b7044f1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSHierarchicalDataObject
    {
    }

    [ComImport, Guid("4ea86fdc-ee6f-61f3-b2f8-55c6501b3c80"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSPersistentDataObject
    {
    }

    [ComImport, Guid("7d4798ce-4d99-b7e3-249d-638b165197f1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataObjectReadAccess
    {
    }

    [ComImport, Guid("1fcbd6d5-12f8-abb4-dc7a-37fba0b76eec"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataControl
    {
    }

    [ComImport, Guid("a9758a6b-5190-7ca7-c2e8-8fb41603f024"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataHierarchyMove
    {
    }

    /// <summary>
    /// The scalar value interfaces start here and the array forms follow. None declares a method,
    /// so casting a COM object to one only checks that it answers QueryInterface for that IID.
    /// </summary>
    [ComImport, Guid("79617ab8-b8f5-562f-23d9-3dfb2860d0ef"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSShort
    {
    }

    [ComImport, Guid("da66cc10-a611-a182-ebee-98bf47af6f8e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSUnsignedShort
    {
    }

    [ComImport, Guid("86b00391-f209-58a0-573a-1b4fc5d983ce"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSLong
    {
    }

    [ComImport, Guid("0f99a869-04ff-953b-c065-01a66a104fd4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSUnsignedLong
    {
    }

    [ComImport, Guid("ba20ba0e-9071-5cc6-993f-00bbf419c45a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSHyper
    {
    }

    [ComImport, Guid("bda20a01-e0d1-be75-ede2-df15c69aacc2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSFloat
    {
    }

    [ComImport, Guid("6c697b38-988c-c459-bd36-b1fa71619356"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDouble
    {
    }

    [ComImport, Guid("8717586c-51d6-cb5f-1e83-2d5dbcdddda9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSString
    {
    }

    [ComImport, Guid("88141d4d-6ea1-5668-2ee4-1651f3c1e240"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataROID
    {
    }

    [ComImport, Guid("f6966c8c-7fc7-6898-184e-67f98cedb3ce"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSByteArray
    {
    }

    [ComImport, Guid("ca6e0240-514f-811d-4458-d17b2e8126d9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSShortArray
    {
    }

    [ComImport, Guid("7e74035e-591f-3a01-6e5d-1a3a95ce6d3e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSUnsignedShortArray
    {
    }

    [ComImport, Guid("56da7627-53e4-effc-167c-aa7d18a8644b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSLongArray
    {
    }

    [ComImport, Guid("c0e711b7-0731-9333-fa95-9ac133332c89"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSUnsignedLongArray
    {
    }

    [ComImport, Guid("c232646c-224f-f548-5a64-306166a4d7fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSHyperArray
    {
    }

    [ComImport, Guid("1e0e1060-753a-fdb5-8aba-9d17d7b4bdc8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSFloatArray
    {
    }

    [ComImport, Guid("2d326f13-ca4a-b012-f7b8-b6a28cd8dc00"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDoubleArray
    {
    }

    [ComImport, Guid("d9e6447e-3511-744d-44bc-d7829bed872c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSStringArray
    {
    }

    [ComImport, Guid("31eec025-131c-6ca0-5753-5a2f94a52391"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataROIDArray
    {
    }

    [ComImport, Guid("a8ef2d76-9da3-636d-6351-5cf757c16f3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataObjectArray
    {
    }

    /// <summary>
    /// The first notify interface. From here on every method is a callback: an implementing sink
    /// receives these calls, and the caller sees any exception the sink throws as a failing
    /// HRESULT.
    /// </summary>
    [ComImport, Guid("24c9780a-f327-3d20-1098-7b4143779ee4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataObjectNotify
    {
        /// <summary>
        /// The object is named only by its roid string, marshaled under default COM interop rules
        /// because no MarshalAs is given. No object pointer comes with it.
        /// </summary>
        void onDataDeleted(string roid);

        /// <summary>
        /// This has the same shape as onDataDeleted but occupies the second vtable slot. Swapping
        /// the two declarations would send deletions to the update handler.
        /// </summary>
        void onDataUpdated(string roid);
    }

    /// <summary>
    /// Each callback here passes two IID-and-pointer pairs: iid1 goes with dataObject and iid2 with
    /// value, and the int tag sits between them.
    /// </summary>
    [ComImport, Guid("fdfaba28-06b0-d937-8f88-3280f38dba08"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataAttributeNotify
    {
        /// <summary>
        /// dataObject and value are raw interface pointers, not runtime callable wrappers. A
        /// receiver turns them into objects itself, for example with Marshal.GetObjectForIUnknown
        /// as the job example does, after checking the matching IID.
        /// </summary>
        void onDataAttributeAdded(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);

        void onDataAttributeRemoved(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);

        void onDataAttributeChanged(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);
    }

    /// <summary>
    /// This uses the same three-slot layout and parameter list as IPMSDataAttributeNotify, but it
    /// is a distinct interface. A .NET class implementing only one of the two does not answer
    /// QueryInterface for the other.
    /// </summary>
    [ComImport, Guid("1bc6857f-49d7-a53f-e6ac-738355d02c9d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSDataAttributeTransientNotify
    {
        void onDataAttributeTransientAdded(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);

        void onDataAttributeTransientRemoved(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);

        void onDataAttributeTransientChanged(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);
    }

    /// <summary>
    /// Again the slots run added, removed, changed in that order with the shared parameter list.
    /// Only the IID and the method names separate these callbacks from the attribute ones.
    /// </summary>
    [ComImport, Guid("86d8ca58-38ad-4cae-750d-bd22df4e9557"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSNestedDataObjectNotify
    {
        void onNestedDataObjectAdded(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);

        void onNestedDataObjectRemoved(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);

        void onNestedDataObjectChanged(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);
    }

    /// <summary>
    /// This closes the set: four of the five notify interfaces here share one parameter list and
    /// differ only in IID and method names.
    /// </summary>
    [ComImport, Guid("e783497a-29b1-3040-3dcd-a054c4e9be25"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSNestedDataObjectTransientNotify
    {
        void onNestedDataObjectTransientAdded(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);

        void onNestedDataObjectTransientRemoved(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);

        void onNestedDataObjectTransientChanged(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2, IntPtr value);
    }
}
