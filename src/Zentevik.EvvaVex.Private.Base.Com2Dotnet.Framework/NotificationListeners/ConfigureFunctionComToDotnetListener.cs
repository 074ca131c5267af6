using System;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.FSF;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller;


namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    //---------------------------------------------------------------------------
    // ConfigureFunctionComToDotnetListener - Public Class
    // This is the ConfigureFunction event listener in COM codebase. It is only accessible to Managed code.
    //---------------------------------------------------------------------------
    public class ConfigureFunctionComToDotnetListener : ConnectionPointSinkSubscriber, IPMSConfigureFunctionNotify
    {
        private ConfigureFunctionEventHandler configureFunctionEventDelegate;

        /// <summary>
        /// Passed to the handler on every notification; it stays null until SetConfigureFunction is
        /// called.
        /// </summary>
        private Object configureFunction;
        //---------------------------------------------------------------------------
        // ConfigureFunctionComToDotnetListener (constructor). 	Public constructor
        // Opens Connection point to the function, starts listening and stores references as needed.
        // If these events or functions fail, they will throw a detailed Exception.
        //----------------------------------------------------------------------------
        public ConfigureFunctionComToDotnetListener(Object aComObject, Guid theRiid) : base(aComObject, theRiid)
        {
        }

        //-------------
        // Class Methods
        //-------------
        //---------------------------------------------------------------------------
        // SetConfigureFunction():		                       Method
        // method that stores references of configureFunction
        //---------------------------------------------------------------------------
        public void SetConfigureFunction(Object configureFunctionRef)
        {
            // The field is read on each notification, so later notifications see whatever
            // reference was set last.
            configureFunction = configureFunctionRef;
        }

        //-------------
        // Class Properties
        //-------------
        //----------------------------------------------------------------------------
        // ConfigureFunctionEventDelegate is a	Public Property
        // Sets the delegate used by ConfigureFunctionEventDelegate event
        //----------------------------------------------------------------------------
        public ConfigureFunctionEventHandler ConfigureFunctionEventDelegate
        {
            // Replaces the stored delegate; null removes the subscription and lets CanUnadvise
            // return true.
            set { configureFunctionEventDelegate = value; }
            get { return configureFunctionEventDelegate; }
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
            // Only the event delegate is checked; whether configureFunction is set does not affect
            // the result.
            if ((configureFunctionEventDelegate == null))
            {
                canUnadvise = true;
            }
            return canUnadvise;
        }

        //---------------------------------------------------------------------------
        // OnConfigureFunctionChanged():				        Public Method
        // method that is called from any function connection point pumping object on the OnConfigureFunctionChanged() 
        // event.
        // method then converts the COM arguments passed in into the IArguments object that .Net code understands.
        // This method then looks up delagates passed and only calls those that are subscribed to the 
        // ConfigureFunctionChanged delegate ConfigureFunctionEventDelegate().
        //---------------------------------------------------------------------------
        public virtual void OnConfigureFunctionChanged(IntPtr pEventData)
        {
            Exception engineKitException = null;

            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSConfigureFunctionNotify");

            try
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name,
                                      "IPMSConfigureFunctionNotify.OnConfigureFunctionChanged");
                }

                // There is no IID argument to check here; the pointer is always wrapped as a data
                // object.
                object comDataObject = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pEventData,"CPMSDataObject");

                lock (listenerLockObject)
                {
                    if (configureFunctionEventDelegate != null)
                    {
                        // The as-cast yields null when no function was set or the stored object is
                        // not an IConfigureFunction, so handlers must accept a null first
                        // argument.
                        configureFunctionEventDelegate(configureFunction as IConfigureFunction,
                                        (IDataObject)comDataObject);
                    }
                }                    
            }
            catch (Exception ex)
            {
                // Handler exceptions and wrapping failures are converted here and rethrown after
                // logging.
                engineKitException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogExit(this.GetType().Assembly.FullName, GetType().Name,
                                     "IPMSConfigureFunctionNotify.OnConfigureFunctionChanged", engineKitException);
                }
            }
            // Thrown only after the exit log has been written.
            if (engineKitException != null)
            {
                throw engineKitException;
            }
        }

       
    }
}
