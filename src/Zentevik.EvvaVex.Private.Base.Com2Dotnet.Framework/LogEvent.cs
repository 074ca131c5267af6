/*
 * Defines this framework's logging categories as static instances, each initialized with the
 * shared OID plus a distinct sequence number and name. Other code passes them to Log calls and
 * checks isOn before building costly messages, as the wrapper factory's cleanup does.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
    public sealed class LogEvent : BaseLogEvent
    {
        /// <summary>
        /// The same first argument for every Init call below; the second argument, 0 to 14, tells
        /// the events apart.
        /// </summary>
        private const int OID = 71200;

        public LogEvent()
        {
        }

        #pragma warning disable 1591
        internal static BaseLogEvent UNKNOWN = new LogEvent().Init(OID, 0, "UNKNOWN");
        internal static BaseLogEvent COMCALLSSTATISTICS = new LogEvent().Init(OID, 1, "COMCALLSSTATISTICS");
        internal static BaseLogEvent COMCALLSTRACER = new LogEvent().Init(OID, 2, "COMCALLSTRACER");
        internal static BaseLogEvent COMCUSTOMREGISTRATION = new LogEvent().Init(OID, 3, "COMCUSTOMREGISTRATION");
        internal static BaseLogEvent COMFAILEXCEPTION = new LogEvent().Init(OID, 4, "COMFAILEXCEPTION");
        internal static BaseLogEvent COMWRAPPERCONFIGURATION = new LogEvent().Init(OID, 5, "COMWRAPPERCONFIGURATION");
        internal static BaseLogEvent COMWRAPPERFACTORY = new LogEvent().Init(OID, 6, "COMWRAPPERFACTORY");
        internal static BaseLogEvent CONFIGURATIONINITIALIZER = new LogEvent().Init(OID, 7, "CONFIGURATIONINITIALIZER");
        internal static BaseLogEvent PUREDOTNETWRAPPERFACTORY = new LogEvent().Init(OID, 8, "PUREDOTNETWRAPPERFACTORY");
        internal static BaseLogEvent COMUTILS = new LogEvent().Init(OID, 9, "COMUTILS");

        /// <summary>
        /// These three fields use camel-case names, while their registered names stay upper case,
        /// two of them with underscores.
        /// </summary>
        internal static BaseLogEvent forceIPMSInterfaces = new LogEvent().Init(OID, 10, "FORCE_IPMS_INTERFACES");
        internal static BaseLogEvent fillStackDetail = new LogEvent().Init(OID, 11,"FILL_STACK_DETAIL");
        internal static BaseLogEvent comNotification = new LogEvent().Init(OID, 12,"COMNOTIFICATION");
        /// <summary>
        /// The wrapper factory's cleanup counts retained wrapper types and logs that breakdown only
        /// when this event is on.
        /// </summary>
        internal static BaseLogEvent COMWRAPPERFACTORYDETAILS = new LogEvent().Init(OID, 13, "COMWRAPPERFACTORYDETAILS");
        internal static BaseLogEvent PUREDOTNETFACTORYDETAILS = new LogEvent().Init(OID, 14, "PUREDOTNETFACTORYDETAILS");
        #pragma warning restore 1591
    }
}
