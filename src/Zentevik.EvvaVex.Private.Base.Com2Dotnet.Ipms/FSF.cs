/*
 * Declares four method-less COM interfaces for surveys, configure functions, the FSP controller
 * and parameter functions, plus one notify interface for each with a single callback. Every
 * callback takes only an IntPtr to event data. The managed side therefore gets no typed structure
 * and must read the data itself, for example with Marshal.PtrToStructure once its layout is known.
 */
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.FSF
{
    [ComImport, Guid("214314be-f512-24f6-ef15-882e43809a51"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSSurveyEx
    {
    }

    [ComImport, Guid("3c860b45-e311-c8ee-dc45-d6bf8022a2c3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSConfigureFunction
    {
    }

    [ComImport, Guid("b56c33b3-8b61-5f90-7fa2-c76835cbdd4e"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSFSPController
    {
    }

    [ComImport, Guid("fae4e0d7-036b-01fa-2753-a378603b3949"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSParameterFunction
    {
    }

    [ComImport, Guid("6074db64-44d3-99a8-fc4e-ef3597c52298"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSSurveyExNotify
    {
        /// <summary>
        /// Each notify interface has one slot. All four share this shape and differ only in IID and
        /// method name.
        /// </summary>
        void OnSurveyExChanged(IntPtr pEventData);
    }

    [ComImport, Guid("2a2d3ecf-4951-5268-1eae-8cf021a17628"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSConfigureFunctionNotify
    {
        void OnConfigureFunctionChanged(IntPtr pEventData);
    }

    [ComImport, Guid("8d66e21c-a0c9-fb1b-0c88-1a5b8b6adfeb"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSFSPControllerNotify
    {
        void OnFSPControllerChanged(IntPtr pEventData);
    }

    [ComImport, Guid("5ee35d58-31a1-c98b-6a16-a3016f7c5aad"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPMSParameterFunctionNotify
    {
        void OnParameterFunctionChanged(IntPtr pEventData);
    }
}
