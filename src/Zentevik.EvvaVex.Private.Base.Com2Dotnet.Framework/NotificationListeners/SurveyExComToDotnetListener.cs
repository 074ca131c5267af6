/*
 * Forwards native SurveyEx change callbacks to one managed SurveyEventHandler, using a source
 * object stored beforehand through SetSurveyEx as the sender. Unlike the other listeners, it
 * checks no interface id: the event data pointer is wrapped as a data object and passed on.
 * Exceptions are converted by ComUtils.ParseException, logged on exit and rethrown.
 */
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.FSF;
using System;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners
{
    /// <summary>
    /// SurveyExComToDotnetListener class.
    /// </summary>
    public class SurveyExComToDotnetListener :
        ConnectionPointSinkSubscriber,
        IPMSSurveyExNotify
    {
        /// <summary>
        /// surveyExEventDelegate.
        /// </summary>
        private Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller.SurveyEventHandler surveyExEventDelegate = null;

        /// <summary>
        /// The source handed to the handler; it stays null until SetSurveyEx is called.
        /// </summary>
        private object surveyEx = null;

        /// <summary>
        /// Initializes a new instance of the SurveyExComToDotnetListener class.
        /// </summary>
        /// <param name="aComObject">a com object.</param>
        /// <param name="theRiid">theRiid.</param>
        public SurveyExComToDotnetListener(object aComObject, Guid theRiid)
            : base(aComObject, theRiid)
        {
        }

        /// <summary>
        /// A callback that arrives before this call passes null as the sender.
        /// </summary>
        public void SetSurveyEx(object surveyExRef)
        {
            this.surveyEx = surveyExRef;
        }

        /// <summary>
        /// Gets or sets the event SurveyEx Event handler.
        /// </summary>
        public Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller.SurveyEventHandler SurveyExEventDelegate
        {
            get
            {
                return surveyExEventDelegate;
            }

            set
            {
                surveyExEventDelegate = value;
            }
        }

        /// <summary>
        /// CanUnadvise.
        /// </summary>
        /// <returns>true if all event handler are null else false.</returns>
        public override bool CanUnadvise()
        {
            bool retVal = false;

            // Reads through the property, which returns the same field; null means there is
            // nothing to notify.
            if (null == this.SurveyExEventDelegate)
            {
                retVal = true;
            }

            return retVal;
        }

        public virtual void OnSurveyExChanged(IntPtr pEventData)
        {
            Exception raisedException = null;

            bool isLoggingEnabled =
            ComUtils.EntryExitLogging("IPMSSurveyExNotify");
            try
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogEntry(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSSurveyExNotify.OnSurveyExChanged");
                }

                // No interface id is checked, so any pointer is handed to the wrapper factory with
                // the CPMSDataObject hint.
                object lEventData =
                PureDotnetWrapperFactory.GetPureDotnetWrapperFor(
                pEventData, "CPMSDataObject");

                lock (listenerLockObject)
                {
                    // return if no delegate is available to notify receiver
                    if (null == SurveyExEventDelegate)
                    {
                        // finally still runs, logging the exit with a null exception.
                        return;
                    }
                    else
                    {
                        // The as cast gives null when surveyEx is unset or is not an ISurveyEx, so
                        // the handler must accept a null sender. The event data uses a hard cast,
                        // which throws if the wrapper is not an IDataObject.
                        SurveyExEventDelegate(
                            this.surveyEx as Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller.ISurveyEx, (Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataObject)lEventData);
                    }
                }
            }
            catch (Exception e)
            {
                // Kept so that LogExit records it before the rethrow below.
                raisedException = ComUtils.ParseException(e);
            }
            finally
            {
                if (isLoggingEnabled)
                {
                    ComUtils.LogExit(
                    this.GetType().Assembly.FullName,
                    this.GetType().Name,
                    "IPMSSurveyExNotify.OnSurveyExChanged",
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
