using System;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Services.ComponentControl;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    //---------------------------------------------------------------------------
    // ComponentControlExComToDotnetListener.  		 Public Class
    // This is the ComponentControlEx event listener in COM codebase. It is only accessable to Managed code.
    //---------------------------------------------------------------------------
    public class ComponentControlExComToDotnetListener : ConnectionPointSinkSubscriber, IPMSComponentControlNotifyEx
    {
        /// <summary>
        /// The only subscription this listener holds; null means no handler for componentExited.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl.ComponentControlEventHandler
            componentControlComponentExitedEventDelegate;


        //---------------------------------------------------------------------------
        // ComponentControlExComToDotnetListener(constructor). 	Public constructor
        // Opens Connection point to the component, starts listening and stores references as needed.
        // If these events or functions fail, they will throw a detailed Exception.
        //----------------------------------------------------------------------------
        public ComponentControlExComToDotnetListener(object aComObject, ref Guid theRiid) : base(aComObject, theRiid)
        {
        }

        //-------------
        // Class Properties
        //-------------
        //----------------------------------------------------------------------------
        // ComponentControlComponentExitedEventDelegate is a	Public Property
        // Sets the delegate used by ComponentControlComponentExitedEventDelegate Event
        //----------------------------------------------------------------------------
        public ComponentControlEventHandler ComponentControlComponentExitedEventDelegate
        {
            // Replaces the stored delegate; null removes the subscription and makes CanUnadvise
            // return true.
            set { componentControlComponentExitedEventDelegate = value; }
            get { return componentControlComponentExitedEventDelegate; }
        }

        //----------
        // Class methods
        //----------
        //---------------------------------------------------------------------------
        // CanUnadvise():						Method
        // method return true if we are allowed to unadvise the listener.
        //---------------------------------------------------------------------------
        public override bool CanUnadvise()
        {
            bool canUnadvise = false;
            // With a single delegate, this returns true as soon as that delegate is null.
            if ((componentControlComponentExitedEventDelegate == null))
            {
                canUnadvise = true;
            }
            return canUnadvise;
        }

        //---------------------------------------------------------------------------
        // componentExited():				            Public 	 Method
        // method that is called from any component connection point pumping object on the componentExited() event.
        // method then converts the COM arguments passed in into theIArguments object that .Net code understands.
        // This method then looks up delagates passed and only calls those that are subscribed to the 
        // ComponentExited delegate ComponentControlComponentExitedEventDelegate().
        //---------------------------------------------------------------------------
        public virtual void componentExited(ref Guid riid, IntPtr pIDataObject)
        {
            // Holds the parsed exception until the exit log has been written.
            Exception engineKitException = null;

            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSComponentControlNotifyEx");

            try
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name,
                                      "IPMSPerformerNotify.componentExited");
                }

                // Only the data object IID is accepted; any other IID raises ArgumentException,
                // which is parsed and rethrown like other failures.
                if (riid.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    object comDataObject = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pIDataObject,
                        "CPMSDataObject");

                    // Wrapping happens before the lock; only the null check and the handler call
                    // run under listenerLockObject.
                    lock (listenerLockObject)
                    {
                        if (componentControlComponentExitedEventDelegate != null)
                        {
                            // A wrapper that is not an IDataObject makes this cast throw, and that
                            // exception follows the same parse-and-rethrow path.
                            componentControlComponentExitedEventDelegate((IDataObject)comDataObject);
                        }
                    }
                }
                else
                {
                    StringBuilder exceptionStr = new StringBuilder();
                    exceptionStr.Append("iid's doesn't match in ");
                    exceptionStr.Append("ComponentControlExComToDotnetListener:");
                    exceptionStr.Append(" componentExited() method");
                    throw new ArgumentException(exceptionStr.ToString());
                }
            }
            catch (Exception ex)
            {
                // Handler exceptions and the IID mismatch are both converted here.
                engineKitException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name,
                                     "IPMSComponentControlNotifyEx.componentExited", engineKitException);
                }
            }
            // Thrown after finally so the exit log records the failure first.
            if (engineKitException != null)
            {
                throw engineKitException;
            }
        }
    }
}
