/*
 * Forwards native user-progress callbacks to one managed UserProgressEventHandler. Instead of
 * comparing riid with a fixed id, the callback asks ComUtils.SupportsInterface about the source
 * pointer and riid. It then wraps the pointer with the type hint unknown and hands the handler the
 * wrapper as a plain object, with the float progress unchanged. Exceptions are converted by
 * ComUtils.ParseException, logged on exit and rethrown.
 */
namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.
    NotificationAdapters;
    using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job;
    using Zentevik.EvvaVex.Public.Interfaces.Job;
    using System;
    using System.Text;

    /// <summary>
    /// UserProgressComToDotnetListener class.
    /// </summary>
    public class UserProgressComToDotnetListener :
        ConnectionPointSinkSubscriber,
        IPMSUserProgressNotify
    {
        /// <summary>
        /// userProgressEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Job.UserProgressEventHandler userProgressEventDelegate = null;

        /// <summary>
        /// Initializes a new instance of the
        /// UserProgressComToDotnetListener class.
        /// </summary>
        /// <param name="aComObject">a com object.</param>
        /// <param name="theRiid">theRiid.</param>
        public UserProgressComToDotnetListener(
            object aComObject, Guid theRiid)
            : base(aComObject, theRiid)
        {
        }

        /// <summary>
        /// Gets or sets the event UserProgress Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Job.UserProgressEventHandler UserProgressEventDelegate
        {
            get
            {
                return userProgressEventDelegate;
            }

            set
            {
                userProgressEventDelegate = value;
            }
        }

        /// <summary>
        /// CanUnadvise.
        /// </summary>
        /// <returns>true if all event handler are null else false.</returns>
        public override bool CanUnadvise()
        {
            bool retVal = false;

            // Reads through the property; null means no handler, so the result is true.
            if (null == UserProgressEventDelegate)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// OnUserProgress.
        /// </summary>
        /// <param name="riid">as Guid.</param>
        /// <param name="eventSourcePtr">as IntPtr.</param>
        /// <param name="userProgress">userProgress.</param>
        public virtual void onUserProgress(
            ref Guid riid, IntPtr eventSourcePtr, float userProgress)
        {
            Exception raisedException = null;

            // Read once so that entry and exit logging agree for this call.
            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSUserProgressNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSUserProgressNotify.onUserProgress");
                }

                // The accepted id depends on the source pointer, so the listener is not tied to
                // one interface; a false result throws below.
                if (ComUtils.SupportsInterface(eventSourcePtr, riid))
                {
                    // The type hint is unknown because the source interface is not fixed, and the
                    // wrapper is made before the handler check.
                    object lPerformerObj =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                    eventSourcePtr, "unknown");

                    // The handler runs while the lock is held, delaying other code that locks
                    // listenerLockObject.
                    lock (listenerLockObject)
                    {
                        // return if no delegate is available to notify receiver
                        if (null == UserProgressEventDelegate)
                        {
                            // finally still runs and logs the exit with a null exception.
                            return;
                        }
                        else
                        {
                            // No cast is applied: the handler receives the wrapper as object, and
                            // userProgress arrives as sent, so 0.5f stays 0.5f.
                            UserProgressEventDelegate(
                                lPerformerObj, userProgress);
                        }
                    }
                }
                else
                {
                    // this will never come when Listener is registered properly
                    // though handling if occur at runtime
                    StringBuilder lExceptionMessage = new StringBuilder();
                    lExceptionMessage.Append(
                    "iid's doesn't match in ");
                    lExceptionMessage.Append(
                    "UserProgressComToDotnetListener:");
                    lExceptionMessage.Append(
                    " onUserProgress() method");
                    throw new
                    ArgumentException(lExceptionMessage.ToString());
                }
            }
            catch (Exception e)
            {
                // Stored so that LogExit can record it before the rethrow.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSUserProgressNotify.onUserProgress",
                    raisedException);
                }
            }

            if (raisedException != null)
            {
                // The caller receives the converted exception after logging.
                throw raisedException;
            }
        }
    }
}
