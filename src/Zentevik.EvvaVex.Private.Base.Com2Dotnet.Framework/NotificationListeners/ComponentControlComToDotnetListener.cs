using System;
using System.Runtime.InteropServices;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Services.ComponentControl;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl;


namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    //---------------------------------------------------------------------------
    // ComponentControlComToDotnetListener.  		        Public Class
    // This is the Component Control event listener in COM codebase. It is only accessable to Managed code.
    //---------------------------------------------------------------------------
    public class ComponentControlComToDotnetListener : ConnectionPointSinkSubscriber,
                                                       IPMSComponentControlNotify
    {
        /// <summary>
        /// One delegate per COM notification; null means nobody is subscribed to that event.
        /// </summary>
        private ComponentControlEventHandler componentControlInitializedEventDelegate;
        private ComponentControlEventHandler componentControlActivatedEventDelegate;
        private ComponentControlEventHandler componentControlDeactivatedEventDelegate;        
        private ComponentControlEventHandler componentControlShutdownCompletedEventDelegate;

        //---------------------------------------------------------------------------
        // ComponentControlComToDotnetListener (constructor). 	Public constructor
        // Opens Connection point to the component, starts listening and stores references as needed.
        // If these events or functions fail, they will throw a detailed Exception.
        //----------------------------------------------------------------------------
        public ComponentControlComToDotnetListener(object aComObject, ref Guid theRiid) : base(aComObject, theRiid)
        {
        }

        //----------------------------------------------------------------------------
        // ComponentControlInitializedEventDelegate is a	Public Property
        // Sets the delegate used by ComponentInitialized CP event
        //----------------------------------------------------------------------------
        public ComponentControlEventHandler ComponentControlInitializedEventDelegate
        {
            // Assignment replaces the stored delegate instead of combining with it; null clears
            // the subscription and counts as unsubscribed in CanUnadvise.
            set { componentControlInitializedEventDelegate = value; }
            get { return componentControlInitializedEventDelegate; }
        }

        //----------------------------------------------------------------------------
        // ComponentControlActivatedEventDelegate is a	Public Property
        // Sets the delegate used by ComponentActivated event
        //----------------------------------------------------------------------------
        public ComponentControlEventHandler ComponentControlActivatedEventDelegate
        {
            set { componentControlActivatedEventDelegate = value; }
            get { return componentControlActivatedEventDelegate; }
        }

        //----------------------------------------------------------------------------
        // ComponentControlDeactivatedEventDelegate is a	Public Property
        // Sets the delegate used by ComponentDeactivated  event
        //----------------------------------------------------------------------------
        public ComponentControlEventHandler ComponentControlDeactivatedEventDelegate
        {
            set { componentControlDeactivatedEventDelegate = value; }
            get { return componentControlDeactivatedEventDelegate; }
        }

        //----------------------------------------------------------------------------
        // ComponentControlShutdownCompletedEventDelegate is a	Public Property
        // Sets the delegate used by ComponentShutdownCompleted event
        //----------------------------------------------------------------------------
        public ComponentControlEventHandler ComponentControlShutdownCompletedEventDelegate
        {
            set { componentControlShutdownCompletedEventDelegate = value; }
            get { return componentControlShutdownCompletedEventDelegate; }
        }

        //---------------------------------------------------------------------------
        // CanUnadvise():						Method
        // method return true if we are allowed to unadvise the listener.
        //---------------------------------------------------------------------------
        public override bool CanUnadvise()
        {
            bool canUnadvise = false;
            // Returns false while any one of the four delegates is still set; all four must be
            // cleared before true is returned.
            if ((componentControlInitializedEventDelegate == null) &&
                (componentControlActivatedEventDelegate == null) &&
                (componentControlDeactivatedEventDelegate == null) &&
                (componentControlShutdownCompletedEventDelegate == null) )
            {
                canUnadvise = true;
            }
            return canUnadvise;
        }


        //---------------------------------------------------------------------------
        // initialized():				            Public 	 Method
        // method that is called from any component connection point pumping object on the initialized() event.
        // method then converts the COM arguments passed in into theIArguments object that .Net code understands.
        // This method then looks up delagates passed and only calls those that are subscribed to the 
        // ComponentInitialized delegate ComponentControlInitializedEventDelegate().
        //---------------------------------------------------------------------------
        public virtual void initialized(ref Guid riid, IntPtr pIDataObject)
        {
            // Holds the parsed exception so it can be rethrown after the exit log has been
            // written.
            Exception engineKitException = null;

            // Read once per call so LogExit is written exactly when LogEntry was.
            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSComponentControlNotify");

            try
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name,
                                      "IPMSComponentControlNotify.initialized");
                }

                // Only the data object IID is accepted; any other IID becomes an ArgumentException
                // that is parsed and rethrown to the COM caller like any other failure.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    // The pointer is wrapped before the lock is taken, so only the null check and
                    // the handler call are serialized.
                    object comDataObject = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pIDataObject,
                        "CPMSDataObject");

                    // listenerLockObject is shared by every callback of this listener, so handlers
                    // run one at a time and a slow handler holds back the other events.
                    lock (listenerLockObject)
                    {
                        if (componentControlInitializedEventDelegate != null)
                        {
                            // If the wrapper is not an IDataObject the cast throws
                            // InvalidCastException, which takes the same parse-and-rethrow path.
                            componentControlInitializedEventDelegate((IDataObject) comDataObject);
                        }
                    }
                }
                else
                {
                    StringBuilder exceptionStr = new StringBuilder();
                    exceptionStr.Append("iid's doesn't match in ");
                    exceptionStr.Append("ComponentControlComToDotnetListener:");
                    exceptionStr.Append(" initialized method");
                    throw new ArgumentException(exceptionStr.ToString());
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the IID mismatch and exceptions thrown by the
                // subscribed handler, is converted here.
                engineKitException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name,
                                     "IPMSComponentControlNotify.initialized", engineKitException);
                }
            }
            // Thrown only after finally, so the exit log always records the exception before it
            // leaves the method.
            if (engineKitException != null)
            {
                throw engineKitException;
            }
        }

        //---------------------------------------------------------------------------
        // shutdownCompleted():				        Public  Method
        // method that is called from any component connection point pumping object on the shutdownCompleted() event.
        // method then converts the COM arguments passed in into theIArguments object that .Net code understands.
        // This method then looks up delagates passed and only calls those that are subscribed to the 
        // ComponentShutdownCompleted delegate ComponentControlShutdownCompletedEventDelegate().
        //---------------------------------------------------------------------------
        public virtual void shutdownCompleted(ref Guid riid, IntPtr pIDataObject)
        {
            Exception engineKitException = null;

            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSComponentControlNotify");

            try
            {

                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name,
                                      "IPMSComponentControlNotify.shutdownCompleted");
                }

                // Same IID rule as initialized; a mismatch goes through the same parse, log and
                // rethrow path.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    object comDataObject = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pIDataObject,
                        "CPMSDataObject");

                    // The handler is checked and invoked under the shared listener lock, as in the
                    // other callbacks.
                    lock (listenerLockObject)
                    {
                        if (componentControlShutdownCompletedEventDelegate != null)
                        {
                            componentControlShutdownCompletedEventDelegate((IDataObject)comDataObject);
                        }
                    }
                }
                else
                {
                    StringBuilder exceptionStr = new StringBuilder();
                    exceptionStr.Append("iid's doesn't match in ");
                    exceptionStr.Append("ComponentControlComToDotnetListener:");
                    exceptionStr.Append(" shutdownCompleted() method");
                    throw new ArgumentException(exceptionStr.ToString());
                }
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
                                     "IPMSComponentControlNotify.shutdownCompleted", engineKitException);
                }
            }
            // Rethrown after the exit log, as in initialized.
            if (engineKitException != null)
            {
                throw engineKitException;
            }
        }

        //---------------------------------------------------------------------------
        // activated():				                Public   Method
        // method that is called from any component connection point pumping object on the activated() event.
        // method then converts the COM arguments passed in into theIArguments object that .Net code understands.
        // This method then looks up delagates passed and only calls those that are subscribed to the 
        // ComponentActivated delegate ComponentControlActivatedEventDelegate().
        //---------------------------------------------------------------------------
        public virtual void activated(ref Guid riid, IntPtr pIDataObject)
        {
            Exception engineKitException = null;

            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSComponentControlNotify");

            try
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name,
                                      "IPMSComponentControlNotify.activated");
                }

                // Same IID rule as initialized: anything but the data object IID is rejected.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    object comDataObject = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pIDataObject,
                        "CPMSDataObject");

                    // Serialized with the other callbacks through the shared listener lock.
                    lock (listenerLockObject)
                    {
                        if (componentControlActivatedEventDelegate != null)
                        {
                            componentControlActivatedEventDelegate((IDataObject)comDataObject);
                        }
                    }
                }
                else
                {
                    StringBuilder exceptionStr = new StringBuilder();
                    exceptionStr.Append("iid's doesn't match in ");
                    exceptionStr.Append("ComponentControlComToDotnetListener:");
                    exceptionStr.Append(" activated() method");
                    throw new ArgumentException(exceptionStr.ToString());
                }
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
                                     "IPMSComponentControlNotify.activated", engineKitException);
                }
            }
            // Rethrown after the exit log, as in initialized.
            if (engineKitException != null)
            {
                throw engineKitException;
            }
        }

        //---------------------------------------------------------------------------
        // deactivated():				            Public   Method
        // method that is called from any component connection point pumping object on the deactivated() event.
        // method then converts the COM arguments passed in into theIArguments object that .Net code understands.
        // This method then looks up delagates passed and only calls those that are subscribed to the 
        // ComponentDeactivated delegate ComponentControlDeactivatedEventDelegate().
        //---------------------------------------------------------------------------
        public virtual void deactivated(ref Guid riid, IntPtr pIDataObject)
        {
            Exception engineKitException = null;

            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSComponentControlNotify");

            try
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name,
                                      "IPMSComponentControlNotify.deactivated");
                }

                // Same IID rule as initialized: anything but the data object IID is rejected.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    object comDataObject = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pIDataObject,
                        "CPMSDataObject");

                    // Serialized with the other callbacks through the shared listener lock.
                    lock (listenerLockObject)
                    {
                        if (componentControlDeactivatedEventDelegate != null)
                        {
                            componentControlDeactivatedEventDelegate((IDataObject)comDataObject);
                        }
                    }
                }
                else
                {
                    StringBuilder exceptionStr = new StringBuilder();
                    exceptionStr.Append("iid's doesn't match in ");
                    exceptionStr.Append("ComponentControlComToDotnetListener:");
                    exceptionStr.Append(" deactivated() method");
                    throw new ArgumentException(exceptionStr.ToString());
                }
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
                                     "IPMSComponentControlNotify.deactivated", engineKitException);
                }
            }
            // Rethrown after the exit log, as in initialized.
            if (engineKitException != null)
            {
                throw engineKitException;
            }
        }
    }
}
