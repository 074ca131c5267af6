/*
 * Converts a field service state change, raised with a sender and an IDataObject, into a call on
 * one caller-assigned COMFieldServiceStateChangedEventHandler that takes two IntPtr arguments.
 * AdoptedFieldServiceStateChanged lazily builds the handler bound to OnFieldServiceStateChanged,
 * which passes straight to Notify. Notify obtains the pointers through
 * ComUtils.returnPureAsRequestedCOMInterface, invokes the delegate, and releases both pointers in
 * finally. Unlike the other adapters here, it then rethrows the parsed exception to its caller.
 */
using Zentevik.EvvaVex.Public.Interfaces.Services.FSF.SessionManagement;
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    public class FieldServiceStateChangedNotifyAdapter : MarshalByRefObject
    {
        private COMFieldServiceStateChangedEventHandler valueChangedDelegate = null;

        public COMFieldServiceStateChangedEventHandler ValueChangedDelegate
        {
            get { return valueChangedDelegate; }
            set { valueChangedDelegate = value; }
        }

        /// <summary>
        /// The EventHandler to Add COBRA listners to. The Invocatuion List of this class will link to the other
        /// ..Delegate properties this class exposes.
        /// </summary>
        private FieldServiceStateChangedEventHandler innerChangedEvent = null;
        /// <summary>
        /// Cached after first read, so callers get the same handler instance on every read.
        /// </summary>
        public FieldServiceStateChangedEventHandler AdoptedFieldServiceStateChanged
        {
            get
            {
                if (innerChangedEvent == null)
                    innerChangedEvent = new FieldServiceStateChangedEventHandler(OnFieldServiceStateChanged);

                return innerChangedEvent;
            }
        }

        public void OnFieldServiceStateChanged(object sender, IDataObject eventData)
        {
            Notify(sender, eventData);
        }

        private void Notify(object sender, object eventData)
        {
            // Both start as IntPtr.Zero, so the Release calls in finally have a defined value even
            // when the delegate is null and no conversion runs.
            IntPtr pDataObject = IntPtr.Zero;
            IntPtr pFSC = IntPtr.Zero;
            Exception comException = null;
            bool logCallEntryExit = ComUtils.EntryExitLogging("IFieldServiceStateChangedEvent");

            try
            {
                if (logCallEntryExit)
                    ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name, "IFieldServiceStateChangedEvent.Notify");


                if (valueChangedDelegate != null)
                {
                    // A sender that cannot be converted is only logged, through LogEntry with the
                    // exception message, and the notification still goes out with whatever pFSC
                    // then holds.
                    try
                    {
                        ComUtils.returnPureAsRequestedCOMInterface(sender, ComUtils.IPMSDataControlGuid, out pFSC);
                    }
                    catch (Exception ex)
                    {
                        ComUtils.LogEntry(GetType().Assembly.FullName, GetType().Name,
                            ex.Message + "\nSender is not a COM Visible object");
                    };

                    // This conversion has no local catch, so a failure here skips the delegate
                    // call and goes to the outer catch.
                    ComUtils.returnPureAsRequestedCOMInterface(eventData, ComUtils.IPMSDataObjectGuid, out pDataObject);

                    // The whole multicast chain is called as one, so a throw from any listener
                    // stops the rest and becomes comException.
                    valueChangedDelegate(pFSC, pDataObject);
                }
            }
            catch (Exception ex)
            {
                comException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (logCallEntryExit)
                    ComUtils.LogExit(GetType().Assembly.FullName, GetType().Name, "IFieldServiceStateChangedEvent.Notify", comException);

                ComUtils.Release(pFSC);
                ComUtils.Release(pDataObject);
            }

            // The throw happens after finally, so both pointers are released and the exit is
            // logged before the caller sees the parsed exception.
            if (comException != null)
                throw comException;
        }
    }
}
