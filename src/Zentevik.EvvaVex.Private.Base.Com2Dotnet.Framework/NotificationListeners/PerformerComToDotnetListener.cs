/*
 * Receives native performer-changed callbacks and forwards them to one managed
 * PerformerEventHandler. The callback checks the interface id, wraps the raw performer pointer
 * through PureDotnetWrapperFactory, then invokes the delegate under listenerLockObject. Any
 * exception, including an id mismatch, is converted by ComUtils.ParseException, logged on exit and
 * rethrown to the caller. CanUnadvise reports true once the delegate property has been set to
 * null.
 */
namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters;
    using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Performer;
    using System;
    using System.Text;

    /// <summary>
    /// PerformerComToDotnetListener class.
    /// </summary>
    public class PerformerComToDotnetListener :
        ConnectionPointSinkSubscriber,
        IPMSPerformerNotify
    {
        /// <summary>
        /// performerEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Job.Performer.PerformerEventHandler performerEventDelegate = null;

        /// <summary>
        /// Initializes a new instance of the PerformerComToDotnetListener class.
        /// </summary>
        /// <param name="aComObject">a com object.</param>
        /// <param name="theRiid">theRiid.</param>
        public PerformerComToDotnetListener(object aComObject, Guid theRiid)
            : base(aComObject, theRiid)
        {
        }

        /// <summary>
        /// Gets or sets the event Performer Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Job.Performer.PerformerEventHandler PerformerEventDelegate
        {
            get
            {
                return performerEventDelegate;
            }

            set
            {
                performerEventDelegate = value;
            }
        }

        /// <summary>
        /// CanUnadvise.
        /// </summary>
        /// <returns>true if all event handler are null else false.</returns>
        public override bool CanUnadvise()
        {
            bool retVal = false;

            // Only one handler slot exists, so this check alone decides whether the listener can
            // be unadvised.
            if (null == performerEventDelegate)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// onPerformerChanged.
        /// </summary>
        /// <param name="riid">as Guid.</param>
        /// <param name="pIPerformer">as IntPtr.</param>
        /// <param name="status">as int.</param>
        /// <param name="hanging">as int.</param>
        public virtual void onPerformerChanged(
            ref Guid riid, IntPtr pIPerformer, int status, int hanging)
        {
            Exception raisedException = null;

            // Read once per call, so the same setting governs both the entry log here and the exit
            // log in finally.
            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSPerformerNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSPerformerNotify.onPerformerChanged");
                }

                // Any other interface id goes to the else branch and ends as a rethrown exception.
                if (riid.Equals(ComUtils.IPMSPerformerGuid))
                {
                    // The wrapper is built before the lock and before the null check, so it is
                    // created even when no handler is attached.
                    object lPerformer =
                    PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                        pIPerformer, "CPMSPerformer");

                    // The delegate is read and invoked while the lock is held. The handler
                    // therefore runs inside it, and other code locking listenerLockObject waits
                    // until it returns.
                    lock (listenerLockObject)
                    {
                        // return if no delegate is available to notify receiver
                        if (null == performerEventDelegate)
                        {
                            // Returning here still runs finally, which logs the exit with a null
                            // exception, and nothing is thrown.
                            return;
                        }
                        else
                        {
                            // status is cast straight to PerformerStatus. hanging becomes true for
                            // any nonzero value: 1 or -1 gives true, and 0 gives false.
                            performerEventDelegate(
                                (Zentevik.EvvaVex.Public.Interfaces.Job.Performer.IPerformer)lPerformer,
                                (Zentevik.EvvaVex.Public.Interfaces.Job.Performer.PerformerStatus)status,
                                hanging != LogConstants.TR_TESTFAILED);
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
                    "PerformerComToDotnetListener:");
                    lExceptionMessage.Append(
                    " onPerformerChanged() method");
                    throw new
                    ArgumentException(lExceptionMessage.ToString());
                }
            }
            catch (Exception e)
            {
                // The exception is kept rather than rethrown here so that LogExit in finally can
                // record it first.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSPerformerNotify.onPerformerChanged",
                    raisedException);
                }
            }

            if (raisedException != null)
            {
                throw raisedException;
            }
        }
    }
}
