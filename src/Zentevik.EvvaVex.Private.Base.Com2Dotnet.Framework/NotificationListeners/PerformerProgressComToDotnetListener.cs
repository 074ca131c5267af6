/*
 * Forwards native performer progress callbacks to one managed PerformerProgressEventHandler. Both
 * interface ids must match. The performer and attribution data object pointers are wrapped
 * together by PureDotnetWrapperFactory, and the handler is invoked under listenerLockObject with
 * progress and completion passed through unchanged. Failures, including a mismatched id, are
 * converted by ComUtils.ParseException, logged on exit and rethrown after the finally block.
 */
namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters;
    using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Performer;
    using System;
    using System.Text;

    /// <summary>
    /// PerformerProgressComToDotnetListener class.
    /// </summary>
    public class PerformerProgressComToDotnetListener :
        ConnectionPointSinkSubscriber,
        IPMSPerformerProgressNotify
    {
        /// <summary>
        /// progressEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Job.Performer.PerformerProgressEventHandler progressEventDelegate = null;

        /// <summary>
        /// Initializes a new instance of the PerformerProgressComToDotnetListener class.
        /// </summary>
        /// <param name="aComObject">a com object.</param>
        /// <param name="theRiid">theRiid.</param>
        public PerformerProgressComToDotnetListener(
            object aComObject, Guid theRiid)
            : base(aComObject, theRiid)
        {
        }

        /// <summary>
        /// Gets or sets the Performer Progress Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Job.Performer.PerformerProgressEventHandler ProgressEventDelegate
        {
            get
            {
                return progressEventDelegate;
            }

            set
            {
                progressEventDelegate = value;
            }
        }

        /// <summary>
        /// CanUnadvise.
        /// </summary>
        /// <returns>true if all event handler are null else false.</returns>
        public override bool CanUnadvise()
        {
            bool retVal = false;

            // The single handler slot decides unadvising: null gives true, and any attached
            // handler gives false.
            if (null == progressEventDelegate)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// onPerformerProgressChanged.
        /// </summary>
        /// <param name="riid">as Guid.</param>
        /// <param name="pIPerformer">as IntPtr.</param>
        /// <param name="progress">progress.</param>
        /// <param name="completion">completion.</param>
        /// <param name="riid2">riid2.</param>
        /// <param name="pIDataObject">as IntPtr.</param>
        public virtual void onPerformerProgressChanged(
            ref Guid riid, IntPtr pIPerformer, int progress,
            int completion, ref Guid riid2, IntPtr pIDataObject)
        {
            Exception raisedException = null;

            // Evaluated once so that entry and exit logging agree for this call.
            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSPerformerProgressNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSPerformerProgressNotify.onPerformerProgressChanged");
                }

                // Both checks must pass, so a correct performer id paired with any other second id
                // still throws. riid describes pIPerformer and riid2 describes pIDataObject.
                if (riid.Equals(ComUtils.IPMSPerformerGuid) &&
                riid2.Equals(ComUtils.IPMSDataObjectGuid))
                {
                    object lPerformer;
                    object lAttributionDataObject;

                    // One call wraps both pointers, each with its own type hint, and returns them
                    // through the out parameters declared above.
                    PureDotnetWrapperFactory.GetPureDotnetWrappersFor(
                        pIPerformer, "CPMSPerformer", out lPerformer, pIDataObject,
                        "CPMSDataObject", out lAttributionDataObject);

                    // The handler runs while the lock is held, so code locking listenerLockObject
                    // elsewhere waits for it to return.
                    lock (listenerLockObject)
                    {
                        // return if no delegate is available to notify receiver
                        if (null == progressEventDelegate)
                        {
                            // Returning inside try still runs finally, so the exit is logged with
                            // no exception.
                            return;
                        }
                        else
                        {
                            // progress and completion are passed as received, with no scaling or
                            // range check; for example, 40 and 100 reach the handler as 40 and
                            // 100.
                            progressEventDelegate(
                                (Zentevik.EvvaVex.Public.Interfaces.Job.Performer.IPerformer)lPerformer, progress, completion,
                                (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)lAttributionDataObject);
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
                    "PerformerProgressComToDotnetListener:");
                    lExceptionMessage.Append(
                    " onPerformerProgressChanged() method");
                    // This throw is caught by the catch below, so callers see the converted
                    // exception, not this one directly.
                    throw new
                    ArgumentException(lExceptionMessage.ToString());
                }
            }
            catch (Exception e)
            {
                // Stored so that LogExit can receive it before it is rethrown.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSPerformerProgressNotify.onPerformerProgressChanged",
                    raisedException);
                }
            }

            if (raisedException != null)
            {
                // Rethrown only after logging has finished.
                throw raisedException;
            }
        }
    }
}
