/*
 * Forwards .NET transient data attribute events to COM listeners. The adapter factory fills the
 * three COM delegate properties and hooks the cached Adopted handlers onto the .NET events; those
 * handlers use the same DataAttributeEventHandler type as the non-transient adapter. Each handler
 * sends the first tag and the first attribute value to Notify along with an added, removed or
 * changed code. Notify gets COM interface pointers for the data object and the attribute value,
 * raises the matching COM delegate and releases both pointers in a finally block. Exceptions
 * raised inside Notify are logged on exit and swallowed.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class represents the COM-.NET DataAttributeTransient Notification Adapter.
    /// This class implements
    /// 1. The pure .NET DataAttributeTransient event handler interface and
    /// 2. Declares force source COM event handler delegates.
    /// </summary>
    public class DataAttributeTransientNotifyAdapter : MarshalByRefObject
    {
        /// <summary>
        /// When DataAttributeTransientNotifyAdapter is created, handle to the COM event Multicast delegates,
        /// which are obtained by the base notify adapter factory are set.
        /// </summary>
        #region Declarations

        private const int dataAttributeTransientAdded = 0;
        /// <summary>
        /// Notify's switch matches on these values, so they must stay distinct, and each handler
        /// passes exactly one of them.
        /// </summary>
        private const int dataAttributeTransientRemoved = 1;
        private const int dataAttributeTransientChanged = 2;

        /// <summary>
        /// A null delegate means no COM listener is attached. When Notify calls this field, it runs
        /// the full multicast chain in one call, so a throwing target stops the rest of the chain
        /// for that event.
        /// </summary>
        private COMDataAttributeTransientEventHandler dataAttributeTransientAddedDelegate;
    
        /// <summary>
        /// Assigning the property replaces the current chain outright.
        /// </summary>
        public COMDataAttributeTransientEventHandler DataAttributeTransientAddedDelegate
        {
            set { dataAttributeTransientAddedDelegate = value; }
            get { return dataAttributeTransientAddedDelegate; }
        }

        /// <summary>
        /// This field holds the COM listeners raised for transient changes and is chosen by the
        /// changed code in Notify.
        /// </summary>
        private COMDataAttributeTransientEventHandler dataAttributeTransientChangedDelegate;
       
        public COMDataAttributeTransientEventHandler DataAttributeTransientChangedDelegate
        {
            set { dataAttributeTransientChangedDelegate = value; }
            get { return dataAttributeTransientChangedDelegate; }
        }

        /// <summary>
        /// This field holds the COM listeners raised for transient removals and is chosen by the
        /// removed code in Notify.
        /// </summary>
        private COMDataAttributeTransientEventHandler dataAttributeTransientRemovedDelegate;
       
        public COMDataAttributeTransientEventHandler DataAttributeTransientRemovedDelegate
        {
            set { dataAttributeTransientRemovedDelegate = value; }
            get { return dataAttributeTransientRemovedDelegate; }
        }

        /// <summary>
        /// The handler is built lazily on the first get and then cached, so every get returns the
        /// instance bound to OnDataAttributeTransientAdded.
        /// </summary>
        private DataAttributeEventHandler innerDataAttributeTransientAddedEvent;
        public DataAttributeEventHandler AdoptedDataAttributeTransientAddedEvent
        {
            get
            {
                if (innerDataAttributeTransientAddedEvent == null)
                    innerDataAttributeTransientAddedEvent
                        = new DataAttributeEventHandler(OnDataAttributeTransientAdded);
                return innerDataAttributeTransientAddedEvent;
            }
        }

        private DataAttributeEventHandler innerDataAttributeTransientRemovedEvent;
        public DataAttributeEventHandler AdoptedDataAttributeTransientRemovedEvent
        {
            get
            {
                if (innerDataAttributeTransientRemovedEvent == null)
                    innerDataAttributeTransientRemovedEvent
                        = new DataAttributeEventHandler(OnDataAttributeTransientRemoved);
                return innerDataAttributeTransientRemovedEvent;
            }
        }

        private DataAttributeEventHandler innerDataAttributeTransientChangedEvent;
        public DataAttributeEventHandler AdoptedDataAttributeTransientChangedEvent
        {
            get
            {
                if (innerDataAttributeTransientChangedEvent == null)
                    innerDataAttributeTransientChangedEvent
                        = new DataAttributeEventHandler(OnDataAttributeTransientChanged);
                return innerDataAttributeTransientChangedEvent;
            }
        }

        /// <summary>
        /// .NET  Event Handler that gets called when a transient DataAttribute
        /// is added. Converts the objects to their COM interfaces and
        /// raises the COM callbacks.
        /// </summary>
        /// <param name="outerObject">DataObject holding the attribute.</param>
        /// <param name="tags">Tags of the attributes; the first one is notified.</param>
        /// <param name="innerObjects">Attribute values; the first one is notified.</param>
        public void OnDataAttributeTransientAdded(
           IDataObject outerObject,
           uint[] tags,
           IDataAttributeValue[] innerObjects)
        {
            // Only index 0 of tags and innerObjects is used. A null or empty array throws here,
            // before Notify's try block, so the error propagates back to the event raiser. The
            // uint tag is cast to int, which in an unchecked context maps values above
            // int.MaxValue to negatives, for example 2147483648 becomes -2147483648.
            Notify(outerObject, (int)tags[0], innerObjects[0], dataAttributeTransientAdded);
        }

        /// <summary>
        /// Same steps as OnDataAttributeTransientAdded, but it selects the removed COM delegate.
        /// </summary>
        public void OnDataAttributeTransientRemoved(
           IDataObject outerObject,
           uint[] tags,
           IDataAttributeValue[] innerObjects)
        {
            Notify(outerObject, (int)tags[0], innerObjects[0], dataAttributeTransientRemoved);
        }

        /// <summary>
        /// Same steps as OnDataAttributeTransientAdded, but it selects the changed COM delegate.
        /// </summary>
        public void OnDataAttributeTransientChanged(
           IDataObject outerObject,
           uint[] tags,
           IDataAttributeValue[] innerObjects)
        {
            Notify(outerObject, (int)tags[0], innerObjects[0], dataAttributeTransientChanged);
        }

        /// <summary>
        /// The order is convert both objects, dispatch by type, then release in finally. Conversion
        /// happens even if no listener is attached for the chosen type.
        /// </summary>
        private void Notify(object dataObject, int tag, object dataAttribute, int type)
        {
            Exception exception = null;

            // Checked once up front so the entry and exit log lines stay paired for this call.
            bool isDebugLog = ComUtils.EntryExitLogging("IPMSDataAttributeTransientEvents");

            // Both pointers are zero-initialised, so a conversion that throws leaves the second
            // one zero and the finally block releases only what was set.
            IntPtr comObj = IntPtr.Zero;
            IntPtr dataAttributeComObj = IntPtr.Zero;

            try
            {
                if (isDebugLog)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                        "IPMSDataAttributeTransientEvents.OnDataAttributeTransientChanged");
                }

                //get the com interface for IPMSDataObject
                ComUtils.returnPureAsRequestedCOMInterface(dataObject, ComUtils.IPMSDataObjectGuid, out comObj);

                //get the com interface for IPMSDataAttributeValue
                ComUtils.returnPureAsRequestedCOMInterface(dataAttribute, ComUtils.IPMSDataAttributeValueGuid, out dataAttributeComObj);

                //Get IDispatch interface to the app delegate
                //call invoke on it passing the type cast object
                switch (type)
                {
                    // Because the type values originate only from the three handlers, the default
                    // branch is not reached through them.
                    case dataAttributeTransientAdded:
                        if (dataAttributeTransientAddedDelegate != null)
                        {
                            // Each raw pointer is passed with the interface ID it was obtained
                            // for, so the COM listener knows how to treat it.
                            dataAttributeTransientAddedDelegate(
                                ref ComUtils.IPMSDataObjectGuid,
                                comObj,
                                tag,
                                ref ComUtils.IPMSDataAttributeValueGuid,
                                dataAttributeComObj);
                        }
                        break;

                    case dataAttributeTransientRemoved:
                        if (dataAttributeTransientRemovedDelegate != null)
                        {
                            dataAttributeTransientRemovedDelegate(
                                ref ComUtils.IPMSDataObjectGuid,
                                comObj,
                                tag,
                                ref ComUtils.IPMSDataAttributeValueGuid,
                                dataAttributeComObj);
                        }
                        break;

                    case dataAttributeTransientChanged:
                        if (dataAttributeTransientChangedDelegate != null)
                        {
                            dataAttributeTransientChangedDelegate(
                                ref ComUtils.IPMSDataObjectGuid,
                                comObj,
                                tag,
                                ref ComUtils.IPMSDataAttributeValueGuid,
                                dataAttributeComObj);
                        }
                        break;

                    // An unmatched type raises nothing, but the converted pointers are still
                    // released below.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is only parsed and kept for the exit log; it is not rethrown, so
                // the caller of the handler never sees listener failures.
                exception = ComUtils.ParseException(e);
            }
            finally
            {
                if (isDebugLog)
                {
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name,
                        "IPMSDataAttributeTransientEvents.OnDataAttributeTransientChanged", exception);
                }
                // Releasing in finally keeps the reference counts taken during conversion balanced
                // on both the success path and the failure path.
                ComUtils.Release(comObj);
                ComUtils.Release(dataAttributeComObj);
            }
        }

        #endregion
    }
}
