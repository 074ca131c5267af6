using System;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    //---------------------------------------------------------------------------
    // DataAttributeComToDotnetListener.  		Public Class : ConnectionPointSinkSubscriber
    // This is the DataAttribute event listener in COM codebase. It is only accessable to Managed code.
    //---------------------------------------------------------------------------
    public class DataAttributeComToDotnetListener : ConnectionPointSinkSubscriber,
                                                    IPMSDataAttributeNotify
    {
        // 
        // For backward compatibility
        //
        private const int ATTRIBUTE_ADDED = 0;
        /// <summary>
        /// Values 0 to 2 select the delegate in Notify. Only these three are handled.
        /// </summary>
        private const int ATTRIBUTE_REMOVED = 1;
        private const int ATTRIBUTE_CHANGED = 2;

        /// <summary>
        /// Each delegate is invoked under listenerLockObject in Notify. A null delegate means that
        /// event is ignored. CanUnadvise reports true only when all three are null.
        /// </summary>
        private DataAttributeEventHandler dataAttributeCreatedEventDelegate;
        private DataAttributeEventHandler dataAttributeChangedEventDelegate;
        private DataAttributeEventHandler dataAttributeRemovedEventDelegate;

        //---------------------------------------------------------------------------
        // DataAttributeComToDotnetListener (constructor). 	Public constructor
        // Opens Connection point to the data object, starts listening and stores references as needed.
        // If these events or functions fail, they will throw a detailed Exception.
        //----------------------------------------------------------------------------
        public DataAttributeComToDotnetListener(object aComObject, Guid theRiid) : base(aComObject, theRiid)
        {
        }

        //-------------
        // Class Properties
        //-------------
        //----------------------------------------------------------------------------
        // DataAttributeCreatedEventDelegate is a	Public Property
        // through this object DataAttribute created event will subscribe
        //----------------------------------------------------------------------------
        public DataAttributeEventHandler DataAttributeCreatedEventDelegate
        {
            set { dataAttributeCreatedEventDelegate = value; }
            get { return dataAttributeCreatedEventDelegate; }
        }

        //----------------------------------------------------------------------------
        // DataAttributeChangedEventDelegate is a	Public Property
        // through this object DataAttribute changed event will subscribe
        //----------------------------------------------------------------------------
        public DataAttributeEventHandler DataAttributeChangedEventDelegate
        {
            set { dataAttributeChangedEventDelegate = value; }
            get { return dataAttributeChangedEventDelegate; }
        }

        //----------------------------------------------------------------------------
        // DataAttributeRemovedEventDelegate is a	Public Property
        // through this object DataAttribute removed event will subscribe
        //----------------------------------------------------------------------------
        public DataAttributeEventHandler DataAttributeRemovedEventDelegate
        {
            set { dataAttributeRemovedEventDelegate = value; }
            get { return dataAttributeRemovedEventDelegate; }
        }

        //----------
        // Class methods
        //----------
        //---------------------------------------------------------------------------
        // onDataAttributeAdded():				Public Method
        // method that is called from the connectionpoint pumping object on the onDataAttributeAdded.
        // method then converts the COM arguments passed in into theIArguments object that .Net code understands.
        // This method then looks up delagates passed and only calls those that were subsrcibed
        // through the DataAttributeCreatedEventDelegate.
        //---------------------------------------------------------------------------
        public virtual void onDataAttributeAdded(ref Guid iid1, IntPtr dataObjectPtr, int tag, ref Guid iid2,
                                                 IntPtr valuePtr)
        {
            // Unlike the notify adapters, exceptions here are rethrown after the exit log, so the
            // COM caller sees the failure. The object thrown is whatever ParseException returns
            // for the caught exception.
            Exception engineKitException = null;
            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSDataAttributeNotify");
            try
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name,
                                      "IPMSDataAttributeNotify.onDataAttributeAdded");
                }
                Notify(iid1, dataObjectPtr, tag, iid2, valuePtr, ATTRIBUTE_ADDED);
            }
            catch (Exception ex)
            {
                engineKitException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name,
                                     "IPMSDataAttributeNotify.onDataAttributeAdded", engineKitException);
                }
            }
            // Thrown only after finally, so the exit log records the exception before it
            // propagates to the COM caller.
            if (engineKitException != null)
            {
                throw engineKitException;
            }
        }

        //---------------------------------------------------------------------------
        // onDataAttributeRemoved():				Public Method
        // method that is called from the connectionpoint pumping object on the onDataAttributeRemoved.
        // method then converts the COM arguments passed in into theIArguments object that .Net code understands.
        // This method then looks up delagates passed and only calls those that were subsrcibed
        // through the DataAttributeRemovedEventDelegate.
        //---------------------------------------------------------------------------
        public virtual void onDataAttributeRemoved(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2,
                                                   IntPtr value)
        {
            // Same logging and rethrow pattern as onDataAttributeAdded, with ATTRIBUTE_REMOVED.
            Exception engineKitException = null;
            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSDataAttributeNotify");
            try
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name,
                                      "IPMSDataAttributeNotify.onDataAttributeRemoved");
                }
                Notify(iid1, dataObject, tag, iid2, value, ATTRIBUTE_REMOVED);
            }
            catch (Exception ex)
            {
                engineKitException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name,
                                     "IPMSDataAttributeNotify.onDataAttributeRemoved", engineKitException);
                }
            }
            if (engineKitException != null)
            {
                throw engineKitException;
            }
        }

        //---------------------------------------------------------------------------
        // onDataAttributeChanged():				Public Method
        // method that is called from the connectionpoint pumping object on the onDataAttributeChanged.
        // method then converts the COM arguments passed in into theIArguments object that .Net code understands.
        // This method then looks up delagates passed and only calls those that were subsrcibed
        // through the DataAttributeChangedEventDelegate.
        //---------------------------------------------------------------------------
        public virtual void onDataAttributeChanged(ref Guid iid1, IntPtr dataObject, int tag, ref Guid iid2,
                                                   IntPtr value)
        {
            // Same logging and rethrow pattern as onDataAttributeAdded, with ATTRIBUTE_CHANGED.
            Exception engineKitException = null;
            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSDataAttributeNotify");
            try
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name,
                                      "IPMSDataAttributeNotify.onDataAttributeChanged");
                }
                Notify(iid1, dataObject, tag, iid2, value, ATTRIBUTE_CHANGED);
            }
            catch (Exception ex)
            {
                engineKitException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name,
                                     "IPMSDataAttributeNotify.onDataAttributeChanged", engineKitException);
                }
            }
            if (engineKitException != null)
            {
                throw engineKitException;
            }
        }

        //----------
        // Private methods
        //-----------
        //---------------------------------------------------------------------------
        // Notify():						    Private Method
        // method that actually notifies the event of a DataAttribute Added, Changed and
        // Removed....via the notificationType passed to it
        //---------------------------------------------------------------------------
        private void Notify(Guid iid1, IntPtr dataObjectPtr, int tag, Guid iid2, IntPtr valuePtr, int notificationType)
        {
            // Both IIDs must name the expected interfaces. Otherwise ArgumentException is thrown,
            // and the calling on method converts it and rethrows it to COM. The check runs before
            // any wrapper is built.
            if (iid1.Equals(ComUtils.IPMSDataObjectGuid) && iid2.Equals(ComUtils.IPMSDataAttributeValueGuid))
            {
                // Set the object now..in case its gc'd...if its ok...the ref count will be bumped up again....
                object dataObjectWrapper;
                object dataAttributeValueWrapper;

                // The wrappers are built before the lock is taken. If this call throws, no
                // delegate is invoked and the exception reaches the calling on method.
                PureDotnetWrapperFactory.GetPureDotnetWrappersFor(dataObjectPtr, "CPMSDataObject", out dataObjectWrapper,
                                                                  valuePtr, "unknown", out dataAttributeValueWrapper);

                // Handlers run while the lock is held. A handler that blocks delays every other
                // notification on this listener that takes the same lock.
                lock (listenerLockObject)
                {
                    // An unknown notificationType matches no case and raises nothing, though the
                    // wrappers were already built.
                    switch (notificationType)
                    {
                        case ATTRIBUTE_ADDED:
                            if (dataAttributeCreatedEventDelegate != null)
                            {
                                // Each event carries a one-element tag array and a one-element
                                // value array. The int tag goes back to uint, so in an unchecked
                                // context -1 arrives as 4294967295.
                                dataAttributeCreatedEventDelegate((IDataObject) dataObjectWrapper,
                                                                  new uint[] {(uint) tag},
                                                                  new[]
                                                                      {
                                                                          (IDataAttributeValue)dataAttributeValueWrapper
                                                                      });
                            }
                            break;

                        case ATTRIBUTE_REMOVED:
                            if (dataAttributeRemovedEventDelegate != null)
                            {
                                dataAttributeRemovedEventDelegate((IDataObject) dataObjectWrapper,
                                                                  new uint[] {(uint) tag},
                                                                  new[]
                                                                      {
                                                                          (IDataAttributeValue)
                                                                          dataAttributeValueWrapper
                                                                      });
                            }
                            break;

                        case ATTRIBUTE_CHANGED:
                            if (dataAttributeChangedEventDelegate != null)
                            {
                                dataAttributeChangedEventDelegate((IDataObject) dataObjectWrapper,
                                                                  new uint[] {(uint) tag},
                                                                  new[]
                                                                      {
                                                                          (IDataAttributeValue)dataAttributeValueWrapper
                                                                      });
                            }
                            break;
                    }
                }
            }
            else
            {
                throw new
                    ArgumentException("iid's doesn't match in DataAttributeComToDotnetListener:onDataAttributeAdded() method");
            }
        }

        //---------------------------------------------------------------------------
        // CanUnadvise():							Method
        // method return true if we are allowed to unadvise the listener.
        //---------------------------------------------------------------------------
        public override bool CanUnadvise()
        {
            // Unadvising is allowed only once no created, changed or removed delegate remains; any
            // single subscriber keeps the listener advised.
            bool canUnadvise = false;
            if ((dataAttributeChangedEventDelegate == null) && (dataAttributeRemovedEventDelegate == null) &&
                (dataAttributeCreatedEventDelegate == null))
            {
                canUnadvise = true;
            }
            return canUnadvise;
        }
    }
}
