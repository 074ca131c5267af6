/*
 * Forwards attribute-transient notifications from a COM event source to .NET handler delegates.
 * The source calls one of three callbacks with two interface ids, a data-object pointer, a tag and
 * a value pointer. Each callback wraps the work in optional entry/exit logging and hands it to
 * Notify with a private event code. Notify checks both ids, turns the two pointers into .NET
 * wrapper objects, then, under the shared listener lock, invokes whichever of the three handlers
 * matches the code. CanUnadvise reports whether every handler has been cleared.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    public class DataAttributeTransientComToDotnetListener : ConnectionPointSinkSubscriber,
              IPMSDataAttributeTransientNotify
    {

        /// <summary>
        /// Handlers for the added, changed and removed events; any of them may be null, and then
        /// that event is wrapped but delivered to no one.
        /// </summary>
        private DataAttributeEventHandler dataAttributeTransientCreatedEventDelegate;
        private DataAttributeEventHandler dataAttributeTransientChangedEventDelegate;
        private DataAttributeEventHandler dataAttributeTransientRemovedEventDelegate;

        /// <summary>
        /// These codes only route a callback to its case in Notify; they are never passed to
        /// handlers or back to the COM side.
        /// </summary>
        private const int ATTRIBUTETRANSIENT_ADDED = 0;
        private const int ATTRIBUTETRANSIENT_REMOVED = 1;
        private const int ATTRIBUTETRANSIENT_CHANGED = 2;

        /// <summary>
        /// The COM object and interface id go unchanged to the base subscriber.
        /// </summary>
        public DataAttributeTransientComToDotnetListener(Object aComObject,
            Guid theRiid) : base(aComObject, theRiid) { }

        public DataAttributeEventHandler DataAttributeTransientCreatedEventDelegate
        {
            get { return dataAttributeTransientCreatedEventDelegate; }
            set { dataAttributeTransientCreatedEventDelegate = value; }
        }

        public DataAttributeEventHandler DataAttributeTransientChangedEventDelegate
        {
            get { return dataAttributeTransientChangedEventDelegate; }
            set { dataAttributeTransientChangedEventDelegate = value; }
        }

        public DataAttributeEventHandler DataAttributeTransientRemovedEventDelegate
        {
            get { return dataAttributeTransientRemovedEventDelegate; }
            set { dataAttributeTransientRemovedEventDelegate = value; }
        }

        /// <summary>
        /// True only when all three handlers are null; one remaining handler is enough to report
        /// that the subscription is still in use.
        /// </summary>
        public override bool CanUnadvise()
        {
            bool canUnadvise = false;
            if (dataAttributeTransientCreatedEventDelegate == null &&
                dataAttributeTransientChangedEventDelegate == null &&
                dataAttributeTransientRemovedEventDelegate == null)
            {
                canUnadvise = true;
            }
            return canUnadvise;
         }

        /// <summary>
        /// Entry point for the added event. Any exception from Notify or a handler is caught,
        /// including the ArgumentException for mismatched ids. It is converted by
        /// ComUtils.ParseException, handed to the exit log and rethrown afterwards. On success
        /// LogExit receives null.
        /// </summary>
        public virtual void onDataAttributeTransientAdded(ref Guid iid1, IntPtr dataObjectPtr,
            int tag, ref Guid iid2, IntPtr valuePtr)
        {
            Exception mipException = null;
            // The flag is read once per call, so the entry and exit log calls are both made or
            // both skipped.
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataAttributeTransientNotify");

            try

            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataAttributeTransientNotify.onDataAttributeTransientAdded");
                }
                Notify(iid1, dataObjectPtr, tag, iid2, valuePtr, ATTRIBUTETRANSIENT_ADDED);
               
            }
            catch (Exception ex)
            {
                mipException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name,
                     "IPMSDataAttributeTransientNotify.onDataAttributeTransientAdded", mipException);
                }
            }
            // Throwing here, after the finally block, ensures the exit entry carrying the
            // exception is logged before the exception reaches the caller.
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// Same flow as the added callback, routed with the removed code.
        /// </summary>
        public virtual void onDataAttributeTransientRemoved(ref Guid iid1,
            IntPtr dataObject, int tag, ref Guid iid2, IntPtr value)
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataAttributeTransientNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataAttributeTransientNotify.onDataAttributeTransientRemoved");
                }
                Notify(iid1, dataObject, tag, iid2, value, ATTRIBUTETRANSIENT_REMOVED);
               
            }
            catch (Exception ex)
            {
                mipException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name,
                     "IPMSDataAttributeTransientNotify.onDataAttributeTransientRemoved", mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// Same flow as the added callback, routed with the changed code.
        /// </summary>
        public virtual void onDataAttributeTransientChanged(ref Guid iid1, IntPtr dataObject,
            int tag, ref Guid iid2, IntPtr value)
        {
            Exception mipException = null;
            bool isLoggingEnabled = ComUtils.EntryExitLogging("IPMSDataAttributeTransientNotify");

            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                      "IPMSDataAttributeTransientNotify.onDataAttributeTransientChanged");
                }
                Notify(iid1, dataObject, tag, iid2, value, ATTRIBUTETRANSIENT_CHANGED);
             
            }
            catch (Exception ex)
            {
                mipException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name, "IPMSDataAttributeTransientNotify.onDataAttributeTransientChanged",
                     mipException);
                }
            }
            if (mipException != null)
            {
                throw mipException;
            }
        }

        /// <summary>
        /// The ref Guid arguments of the callbacks arrive here as copies, since these parameters
        /// are not ref.
        /// </summary>
        private void Notify(Guid iid1, IntPtr dataObjectPtr, int tag, Guid iid2, IntPtr valuePtr,
            int notificationType)
        {
            // Both ids must match exactly, the first as the data-object interface and the second
            // as the attribute-value interface; otherwise nothing is wrapped or delivered.
            if (iid1.Equals(ComUtils.IPMSDataObjectGuid) &&
               iid2.Equals(ComUtils.IPMSDataAttributeValueGuid))
            {
                object dataObjectObject;
                object dataAttributeValueObject;
                // Both pointers are wrapped in one call before the lock is taken, and before any
                // check that a handler is set.
                PureDotnetWrapperFactory.GetPureDotnetWrappersFor(dataObjectPtr, "CPMSDataObject",
                    out dataObjectObject, valuePtr, "unknown", out dataAttributeValueObject);

                // Handlers run while the lock is held, so they are serialized with every other
                // delivery that uses this lock, and a slow handler delays them.
                lock (listenerLockObject)
                {
                    switch (notificationType)
                    {
                        case ATTRIBUTETRANSIENT_ADDED:
                            // Each handler receives one-element arrays. For example, tag 7 becomes
                            // { 7u }. In an unchecked context a tag of -1 becomes 4294967295. A
                            // wrapper that does not implement the cast interface raises
                            // InvalidCastException, which the calling callback catches.
                            if (DataAttributeTransientCreatedEventDelegate != null)
                                DataAttributeTransientCreatedEventDelegate((IDataObject)dataObjectObject,
                                    new uint[] { (uint)tag },
                                    new IDataAttributeValue[] { (IDataAttributeValue)dataAttributeValueObject });
                            break;
                        case ATTRIBUTETRANSIENT_REMOVED:
                            if (DataAttributeTransientRemovedEventDelegate != null)
                                DataAttributeTransientRemovedEventDelegate((IDataObject)dataObjectObject,
                                    new uint[] { (uint)tag },
                                    new IDataAttributeValue[] { (IDataAttributeValue)dataAttributeValueObject });
                            break;
                        case ATTRIBUTETRANSIENT_CHANGED:
                            if (DataAttributeTransientChangedEventDelegate != null)
                                DataAttributeTransientChangedEventDelegate((IDataObject)dataObjectObject,
                                    new uint[] { (uint)tag },
                                    new IDataAttributeValue[] { (IDataAttributeValue)dataAttributeValueObject });
                            break;
                    }
                }
            }
            else
            {
                throw new ArgumentException("iid's doesn't match in "
                + "DataAttributeTransientComToDotnetListener"
                + ":onDataAttributeAdded() method");
            }

        }
    }
}
