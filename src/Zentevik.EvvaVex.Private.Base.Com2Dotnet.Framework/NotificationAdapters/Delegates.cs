/*
 * Declares delegate signatures for native event callbacks. Most pair a ref Guid interface id with
 * an IntPtr interface pointer. Several match the shape of the listener callbacks, for example
 * COMPerformerEventHandler and onPerformerChanged, or COMTaskExecutionControlEventHandler and
 * suspended.
 */
using System;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    #region delegate

    /// <summary>
    /// COMComponentControlEventHandler and COMComponentControlExEventHandler share one parameter
    /// list. A method that fits one fits the other, but the two delegate types cannot be assigned
    /// to each other without conversion.
    /// </summary>
    public delegate void COMComponentControlEventHandler(
    ref Guid riid, IntPtr componentControl);

    public delegate void COMComponentControlExEventHandler(
        ref Guid riid, IntPtr componentControl);

    /// <summary>
    /// Each Guid comes before the pointer it describes: iid1 goes with dataObject and iid2 with
    /// dataAttributeValue, while tag is a plain int between them.
    /// </summary>
    public delegate void COMDataAttributeEventHandler(
    ref Guid iid1, IntPtr dataObject, int tag,
    ref Guid iid2, IntPtr dataAttributeValue);

    public delegate void COMDataAttributeTransientEventHandler(
    ref Guid iid1, IntPtr dataObject, int tag,
    ref Guid iid2, IntPtr dataAttributeValue);

    /// <summary>
    /// Unlike most delegates here, the data arrives as managed strings. length travels beside
    /// stringArray, which already carries its own length.
    /// </summary>
    public delegate void COMDataChildrenEventHandler(
        string parentRoid, int length, string[] stringArray);

    public delegate void COMDataObjectEventHandler(string roid);

    public delegate void COMDataRepositoryEventHandler(
        int length, string[] stringArray);

    public delegate void COMFieldServiceStateChangedEventHandler(
        IntPtr sender, IntPtr eventData);

    public delegate void COMJobEventHandler(
    ref Guid iid1, IntPtr job, int status, int progress, int completion);

    public delegate void COMJobQueueEligibleJobEventHandler(
    ref Guid iid1, IntPtr jobQueue,
    ref Guid iid2, IntPtr job);

    public delegate void COMJobQueueJobEventHandler(
    ref Guid iid1, IntPtr jobQueue,
    ref Guid iid2, IntPtr job);

    public delegate void COMJobQueueStatusEventHandler(
    ref Guid iid1, IntPtr jobQueue, int disabled);

    public delegate void COMJobSchedulerEventHandler(
    ref Guid iid1, IntPtr jobScheduler, int disabled);

    public delegate void COMNestedDataObjectEventHandler(
    ref Guid iid1, IntPtr outerDataObject, int tag,
    ref Guid iid2, IntPtr innerDataObject);

    public delegate void COMNestedDataObjectTransientEventHandler(
    ref Guid iid1, IntPtr outerDataObject, int tag,
    ref Guid iid2, IntPtr innerDataObject);

    /// <summary>
    /// Handling to event for internal proxy function calls.
    /// </summary>
    /// <param name="eventData">
    /// pointer to the com event data
    /// </param>
    public delegate void COMParameterFunctionProxyEventHandler(
    IntPtr eventData);

    /// <summary>
    /// Has the same shape as PerformerComToDotnetListener.onPerformerChanged, which turns hanging
    /// into a bool by comparing it with zero.
    /// </summary>
    public delegate void COMPerformerEventHandler(
    ref Guid iid1, IntPtr performer, int status, int hanging);

    public delegate void COMPerformerProgressEventHandler(
    ref Guid iid1, IntPtr performer, int progress, int completion,
    ref Guid iid2, IntPtr dataObject);

    public delegate void COMServiceStatusEventHandler(
    ref Guid iid1, IntPtr serviceStatus, int status);

    public delegate void COMTaskControlEventHandler(
    ref Guid riid, IntPtr task,
    ref Guid riid1, IntPtr result);

    public delegate void COMTaskExecutionControlEventHandler(
    ref Guid riid, IntPtr result);

    public delegate void COMUserProgressEventHandler(
    ref Guid iid1, IntPtr job, float userProgress);
    #endregion
}
