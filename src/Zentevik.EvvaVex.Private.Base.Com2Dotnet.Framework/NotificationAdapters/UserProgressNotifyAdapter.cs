using Zentevik.EvvaVex.Public.Interfaces.Job;
using Zentevik.EvvaVex.Public.Exceptions;

using System;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters
{
    //--------------------------------------
    // The UserProgressNotifyAdapter class is acts as an adapter between the Dotnet service and COM code.
    // It Translates the call comes from Dotnet code to COM disatch call.
    //--------------------------------------
    public class UserProgressNotifyAdapter : MarshalByRefObject
    {
        /// <summary>
        /// The UserProgressEventHandler is a delegate to the Com internal notification function onUserProgress().
        ///  Notifications received by this adapter are forwarded to COM through this delegate.
        /// </summary>
        private COMUserProgressEventHandler userProgressDelegate;
        /// <summary>
        /// Cache for the managed-side handler; stays null until innerDelegate is first read.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Job.UserProgressEventHandler innerEventDelegate;

        public Zentevik.EvvaVex.Public.Interfaces.Job.UserProgressEventHandler innerDelegate
        {
            get
            {
                if (innerEventDelegate == null)
                {
                    // Created once on first read and then reused, so every read of innerDelegate
                    // returns the same instance bound to OnUserProgress.
                    innerEventDelegate = new Public.Interfaces.Job.UserProgressEventHandler(
                        OnUserProgress);
                }
                return innerEventDelegate;
            }
        }

        // Added property to get and set Com UserProgressEventHandler delegate.
        public COMUserProgressEventHandler UserProgressDelegate
        {
            get { return userProgressDelegate; }
            set { userProgressDelegate = value; }
        }

        //-------------------------------------------------------------------
        // OnUserProgress
        // Method used to receive user progress notifications.
        // Notification information is sent to the registered COM entry point.
        //-------------------------------------------------------------------
        public void OnUserProgress(object source, float userProgress)
        {
            Notify(source, userProgress);
        }

        public void onUserProgress(object source, float userProgress)
        {
            // Same behaviour as OnUserProgress; both spellings end in Notify.
            Notify(source, userProgress);
        }
        //-------------------------------------------------------------------
        // Notify
        // Method used internally when a notification occurs.  Calls the
        // registered COM notification delegate.
        //-------------------------------------------------------------------
        private void Notify(object source, float userProgress)
        {
            // Stays IntPtr.Zero unless an interface lookup assigns it, and that is the value the
            // finally block hands to Release on the early paths.
            IntPtr notificationInterface = IntPtr.Zero;
            Exception engineKitException = null;
            // Set only once the IPMSJob lookup has succeeded, so the catch below can tell a wrong
            // interface type from a failure inside the COM delegate.
            bool isIPMSJobCorrect = false;

            bool useEntryExitLogging = ComUtils.EntryExitLogging("IPMSUserProgressListener");

            try
            {
                // We cannot define a statically valid function Marshaller for the COM event handler since we must marshal the passed source object.  
                // We may pass:
                // IPMSPerformerGuid -> CPMSPerformer,
                // IPMSJobGuid       -> CPMSJob,
                // IPMSProcedureGuid -> CPMSProcedure
                //
                // Each must be correctly marshalled using the correct interface type.
                // Unfortunately, .Net does not support marshalling functions for specific interfaces.
                // However, we may be able to leverage off the functionality which fails if a pointer of the wrong type is sent 
                // and try again with alternate types until the correct pointer format is found.
                //
                // We will explicitly try the pointer format demanded on the ConnectionPoint and will get an EngineKit.IPMSJob
                // from unmanaged code

                if (useEntryExitLogging == true)
                {
                    ComUtils.LogEntry(this.GetType().Assembly.FullName, this.GetType().Name, 
                        "IPMSUserProgressListener.OnUserProgress");
                }

                // With no COM delegate registered the notification is dropped, but entry and exit
                // are still logged.
                if (userProgressDelegate != null)
                {
                    try
                    {
                        ComUtils.returnPureAsRequestedCOMInterface(source, ComUtils.IPMSJobGuid,
                                                                out notificationInterface);
                        isIPMSJobCorrect = true;
                        userProgressDelegate(ref ComUtils.IPMSJobGuid, notificationInterface, userProgress);
                    }
                    catch (Exception)
                    {
                        // The job lookup already worked, so the failure came from the delegate
                        // itself; falling through would call the delegate a second time as a
                        // performer.
                        if (isIPMSJobCorrect == true)
                        {
                            throw;
                        }
                        // Only the performer interface is tried next; if this lookup also fails,
                        // the exception goes to the outer catch.
                        ComUtils.returnPureAsRequestedCOMInterface(source, ComUtils.IPMSPerformerGuid,
                                                                   out notificationInterface);
                        userProgressDelegate(ref ComUtils.IPMSPerformerGuid, notificationInterface, userProgress);
                    }
                }
            }
            catch (Exception ex)
            {
                // The parsed exception is only passed to LogExit; Notify never rethrows, so the
                // .Net caller does not see COM-side failures.
                engineKitException = ComUtils.ParseException(ex);
            }
            finally
            {
                if (useEntryExitLogging == true)
                {
                    ComUtils.LogExit(this.GetType().Assembly.FullName, this.GetType().Name,
                        "IPMSUserProgressListener.OnUserProgress", engineKitException);
                }

                // Runs on every path, so the interface obtained for the delegate call is released
                // even when the delegate throws.
                ComUtils.Release(notificationInterface);
            }
        }
    }
}
