/*
 * Bridges .NET data attribute events to COM listeners. The factory assigns the COM multicast
 * delegates through the three public properties and subscribes the cached Adopted handlers to the
 * .NET events. Each handler picks the first tag and the first attribute value and calls Notify
 * with an added, removed or changed code. Notify turns the data object and the attribute value
 * into raw COM interface pointers, calls the matching COM delegate with both pointers and their
 * interface IDs, and then releases both pointers. Listener failures are caught in Notify, passed
 * only to the exit log, and never reach the caller.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    /// <summary>
    /// This class represents the COM-.NET DataAttribute Notification Adapter.
    /// This class implements
    /// 1. The pure .NET DataAttribute event handler interface and
    /// 2. Declares force source COM event handler delegates.
    /// </summary>
    public class DataAttributeNotifyAdapter : MarshalByRefObject
    {
        /// <summary>
        /// When DataAttributeNotifyAdapter is created, handle to the COM event Multicast delegates,
        /// which are obtained by the base notify adapter factory are set.
        /// </summary>
        #region Declarations

        private const int dataAttributeAdded = 0;
        /// <summary>
        /// These codes are passed by the three handlers and matched by the case labels in Notify,
        /// so each must stay distinct from the others.
        /// </summary>
        private const int dataAttributeRemoved = 1;
        private const int dataAttributeChanged = 2;

        /// <summary>
        /// A null field means no COM listener for that event. Notify invokes the whole multicast
        /// chain in one call, so if one target throws, the later targets in the chain are skipped
        /// and the exception lands in Notify's catch.
        /// </summary>
        private COMDataAttributeEventHandler dataAttributeAddedDelegate;
        private COMDataAttributeEventHandler dataAttributeChangedDelegate;
        private COMDataAttributeEventHandler dataAttributeRemovedDelegate;

        /// <summary>
        /// The setter replaces the whole chain of targets rather than adding to it.
        /// </summary>
        public COMDataAttributeEventHandler DataAttributeAddedDelegate
        {
            set { dataAttributeAddedDelegate = value; }
            get { return dataAttributeAddedDelegate; }
        }
        public COMDataAttributeEventHandler DataAttributeChangedDelegate
        {
            set { dataAttributeChangedDelegate = value; }
            get { return dataAttributeChangedDelegate; }
        }
        public COMDataAttributeEventHandler DataAttributeRemovedDelegate
        {
            set { dataAttributeRemovedDelegate = value; }
            get { return dataAttributeRemovedDelegate; }
        }

        /// <summary>
        /// The handler is created on the first get and cached, so every later get returns the same
        /// instance bound to OnDataAttributeAdded.
        /// </summary>
        private DataAttributeEventHandler innerDataAttributeAddedEvent;
        public DataAttributeEventHandler AdoptedDataAttributeAddedEvent
        {            
            get
            {
                if (innerDataAttributeAddedEvent == null)
                    innerDataAttributeAddedEvent
                        = new DataAttributeEventHandler(OnDataAttributeAdded);
                return innerDataAttributeAddedEvent;
            }
        }

        private DataAttributeEventHandler innerDataAttributeRemovedEvent;
        public DataAttributeEventHandler AdoptedDataAttributeRemovedEvent
        {
            get
            {
                if (innerDataAttributeRemovedEvent == null)
                    innerDataAttributeRemovedEvent
                        = new DataAttributeEventHandler(OnDataAttributeRemoved);
                return innerDataAttributeRemovedEvent;
            }
        }

        private DataAttributeEventHandler innerDataAttributeChangedEvent;
        public DataAttributeEventHandler AdoptedDataAttributeChangedEvent
        {
            get
            {
                if (innerDataAttributeChangedEvent == null)
                    innerDataAttributeChangedEvent
                        = new DataAttributeEventHandler(OnDataAttributeChanged);
                return innerDataAttributeChangedEvent;
            }
        }


        /// <summary>
        /// .NET DataAttribute Event Handler that gets called when a DataAttribute
        /// is added. Converts the objects to their COM interfaces and
        /// raises the COM callbacks.
        /// </summary>
        /// <param name="outerObject">DataObject holding the attribute.</param>
        /// <param name="tags">Tags of the attributes; the first one is notified.</param>
        /// <param name="innerObjects">Attribute values; the first one is notified.</param>
        public void OnDataAttributeAdded(
            IDataObject outerObject,
            uint[] tags,
            IDataAttributeValue[] innerObjects)
        {
            // Only element 0 of each array is forwarded, and any later tags and values are
            // dropped. An empty or null array throws here, outside Notify's try block, so that
            // exception reaches whoever raised the event. In the default unchecked context, a tag
            // above int.MaxValue wraps to a negative number, for example 4294967295 becomes -1.
            Notify(outerObject, (int)tags[0], innerObjects[0], dataAttributeAdded);
        }

        /// <summary>
        /// Same flow as OnDataAttributeAdded, but it raises the removed COM delegate.
        /// </summary>
        public void OnDataAttributeRemoved(
            IDataObject outerObject,
            uint[] tags,
            IDataAttributeValue[] innerObjects)
        {
            Notify(outerObject, (int)tags[0], innerObjects[0], dataAttributeRemoved);
        }

        /// <summary>
        /// Same flow as OnDataAttributeAdded, but it raises the changed COM delegate.
        /// </summary>
        public void OnDataAttributeChanged(
            IDataObject outerObject,
            uint[] tags,
            IDataAttributeValue[] innerObjects)
        {
            Notify(outerObject, (int)tags[0], innerObjects[0], dataAttributeChanged);
        }

        /// <summary>
        /// The conversions run before the switch, so both COM pointers are obtained even when the
        /// chosen delegate is null, and the finally block still releases them.
        /// </summary>
        private void Notify(object dataObject, int tag, object dataAttribute, int type)
        {
            Exception exception = null;

            // The flag is read once so the entry log and the exit log are either both written or
            // both skipped.
            bool isDebugLog = ComUtils.EntryExitLogging("IPMSDataAttributeEvents");
            
            // Both pointers start at zero and stay zero if a conversion throws before assigning
            // them, so the finally block only releases what was actually obtained.
            IntPtr comObj = IntPtr.Zero;
            IntPtr dataAttributeComObj = IntPtr.Zero;

            try
            {
                if (isDebugLog)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                        "IPMSDataAttributeEvents.OnDataAttributeChanged");
                }

                //get the com interface for IPMSDataObject
                ComUtils.returnPureAsRequestedCOMInterface(dataObject, ComUtils.IPMSDataObjectGuid, out comObj);

                //get the com interface for IPMSDataAttributeValue
                ComUtils.returnPureAsRequestedCOMInterface(dataAttribute, ComUtils.IPMSDataAttributeValueGuid, out dataAttributeComObj);

                //Get IDispatch interface to the app delegate
                //call invoke on it passing the type cast object

                switch (type)
                {
                    // The type value comes only from the three handlers above, so one of these
                    // three cases always matches.
                    case dataAttributeAdded:
                        if (dataAttributeAddedDelegate != null)
                        {
                            // The interface IDs travel next to the raw pointers so the COM side
                            // can tell which interface each pointer is.
                            dataAttributeAddedDelegate(
                                ref ComUtils.IPMSDataObjectGuid,
                                comObj,
                                tag,
                                ref ComUtils.IPMSDataAttributeValueGuid,
                                dataAttributeComObj);
                        }
                        break;

                    case dataAttributeRemoved:
                        if (dataAttributeRemovedDelegate != null)
                        {
                            dataAttributeRemovedDelegate(
                                ref ComUtils.IPMSDataObjectGuid,
                                comObj,
                                tag,
                                ref ComUtils.IPMSDataAttributeValueGuid,
                                dataAttributeComObj);
                        }
                        break;

                    case dataAttributeChanged:
                        if (dataAttributeChangedDelegate != null)
                        {
                            dataAttributeChangedDelegate(
                                ref ComUtils.IPMSDataObjectGuid,
                                comObj,
                                tag,
                                ref ComUtils.IPMSDataAttributeValueGuid,
                                dataAttributeComObj);
                        }
                        break;

                    // An unknown code notifies nobody, but the two conversions and the two
                    // releases still happen.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is not rethrown. It is only handed to the exit log, so a failing
                // COM listener never breaks the .NET event source.
                exception = ComUtils.ParseException(e);
            }
            finally
            {
                if (isDebugLog)
                {
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name,
                        "IPMSDataAttributeEvents.OnDataAttributeChanged", exception);
                }
                // These releases run whether the listener returned or threw, balancing the
                // references taken by returnPureAsRequestedCOMInterface.
                ComUtils.Release(comObj);
                ComUtils.Release(dataAttributeComObj);
            }
        }
        #endregion
    }
}
