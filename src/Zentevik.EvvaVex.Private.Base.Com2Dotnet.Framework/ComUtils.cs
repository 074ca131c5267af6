/*
 * Bridges pure .NET objects and COM: it activates COM classes from a type name, ProgID or CLSID
 * through ole32 CoCreateInstance, choosing in-process or local-server context from a flag and
 * per-identifier Wall overrides, and hands .NET objects back to COM callers as interface pointers
 * through wrappers obtained from ComWrapperFactory. Failures cross the boundary through one table
 * of custom HRESULTs: codes become typed managed exceptions, and those exceptions become
 * COMExceptions carrying the matching code. Identity checks, identity hash codes and reference
 * releases run on an MTA thread, either directly or through MtaThreadUtil tasks whose fields are
 * filled before PerformTask and read after it. Static initialization runs Init, which reads the
 * all_inproc flag file, and per-interface entry and exit tracing is decided by flag-file lookups
 * that are cached.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.log;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Process;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Audit;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Performer;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Service;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Scheduler;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.Query;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.Bulk;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Convert;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Utilities;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Services;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Services.ComponentControl;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Services.ObjectBroker;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.FSF;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.Threading;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
    /// <summary>
    /// sealed class constituting, bunch of utilities required for the COM support for Pure Dotnet.
    /// This class is meant to be used as a bunch of utilities class only.
    /// </summary>
    public sealed class ComUtils : IRuntimeDerive
    {
        #region DECLARATIONS



        /// <summary>
        /// File name that Init looks up under SystemConstants.inProcFlagPath; its presence sets
        /// allInProcFlag.
        /// </summary>
        private const string AllInprocFlags = "all_inproc";

        /// <summary>
        /// Text searched for in the current stack trace by callContextIsExternalCOMActivation; a
        /// trace that does not contain it makes that method return true.
        /// </summary>
        private const string COMWRAPPERFACTORY = "ComWrapperFactory";

        const int REGDB_E_CLASSNOTREG = -2147221164; // 0x80040154

        /// <summary>
        /// HRESULT values shared by ScreenHresultAndThrowException and ParseException; SUCCESS is
        /// also compared with the return of Marshal.QueryInterface in SupportsInterface. The SCU
        /// codes from NOT_PRESENT to WRONG_VERSION are consecutive integers, and each maps to one
        /// exception type in ParseException.
        /// </summary>
        private const int SUCCESS = 0;
        private const int E_FAIL = -2147467259;
        private const int SCU_E_NOT_PRESENT = -2147188224;
        private const int SCU_E_NO_CONNECTION = -2147188223;
        private const int SCU_E_OUT_ALREADY_PRESENT = -2147188222;
        private const int SCU_E_IN_PROTECTED = -2147188221;
        private const int SCU_E_NOT_ENOUGH_RESOURCES = -2147188220;
        private const int SCU_E_IN_CONSTRAINT = -2147188219;
        private const int SCU_E_WRONG_VERSION = -2147188218;
        /// <summary>
        /// Handled by ParseException in both directions, but ScreenHresultAndThrowException has no
        /// branch for it, so there it ends in the final FailException.
        /// </summary>
        private const int SCU_E_CANCEL = -2147188216;

        /// <summary>
        /// Set by Init from the presence of the all_inproc flag file and written to the COMUTILS
        /// log, before initialized becomes true.
        /// </summary>
        private static bool allInProcFlag;

        /// <summary>
        /// ole32 activation entry point. PreserveSig = false makes the marshaller throw for a
        /// failing HRESULT and return the interface as the method result, so coCreateInstance sees
        /// failures only in its catch block.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CoCreateInstance", ExactSpelling = true, PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Interface)]
        private static extern object CoCreateInstance(
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid rclsid,
            [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter,
            uint dwClsContext,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid);


        #region COMEXCEPTIONS
        /// <summary>
        /// Used as a template by ThrowNotPresentCOMException, which copies its message and error
        /// code into a new COMException on every call; this shared instance is not thrown in this
        /// class, so it carries no stack trace of its own.
        /// </summary>
        static System.Runtime.InteropServices.COMException notPresent =
            new System.Runtime.InteropServices.COMException("Not present Exception", SCU_E_NOT_PRESENT);

        #endregion

        #region LOGGING
        /// <summary>
        /// Per-interface cache of the EntryExitLogging decision, keyed by interface name and
        /// holding the boxed True or False below. Entries are added and never removed, so a flag
        /// file created or deleted later is not seen for a name that is already cached.
        /// </summary>
        static System.Collections.Hashtable logFlags = new System.Collections.Hashtable(31);
        /// <summary>
        /// Boxed once so that every cache entry reuses the same two objects instead of boxing a new
        /// bool on each lookup.
        /// </summary>
        static object True = true;
        static object False = false;


        /// <summary>
        /// IID of the COM base interface IUnknown used for co creation
        /// </summary>
        public static Guid IID_IUNKNOWN = new Guid("{00000000-0000-0000-c000-000000000046}");

        // Class creation context values - flags memebrs used to instruct
        // OLE ole32.dll CoCreateInstance as to what is to be created

        /// <summary>
        /// Flag for out proc creation
        /// </summary>
        private static uint clsCTXLocalServer = 0x4; // CLSCTX_INPROC_SERVER == 0x1, StandardEXE == 0x4

        /// <summary>
        /// Flag for inproc creation
        /// </summary>
        private static uint clsCTXInProcServer = 0x1;

        #endregion


        #region INTERFACECONTROLENUMERATIONS

        /// <summary>
        /// Set once the class has been initialized.
        /// </summary>
        internal static bool initialized = Init();

        /// <summary>
        /// For logging to be available from com client.
        /// </summary>
        public static Guid IPMSLoggingGuid = typeof(IPMSLogging).GUID;

        /// <summary>
        /// Get the processor object 
        /// </summary>
        public static Guid IPMSProcessSFImageGuid = typeof(IPMSProcessSFImage).GUID;

        /// <summary>
        /// Get (allow to set) the processor object
        /// </summary>
        public static Guid IPMSProcessMFImageGuid = typeof(IPMSProcessMFImage).GUID;

        /// <summary>
        /// Audit Trail component.
        /// </summary>
        public static Guid IPMSAuditTrialGuid = typeof(IPMSAuditTrail).GUID;

        /// Channel for notification about changes in a data object.
        public static Guid IPMSDataObjectNotifyGuid = typeof(IPMSDataObjectNotify).GUID;

        /// Channel for notification about changes in children of a data object.
        public static Guid IPMSDataChildrenNotifyGuid = typeof(IPMSDataChildrenNotify).GUID;

        /// Basic interface of any data object.
        public static Guid IPMSDataObjectGuid =
            typeof(IPMSDataObject).GUID;

        /// Basic interface of any data object factory.
        public static Guid IPMSDataObjectFactoryGuid = typeof(IPMSDataObjectFactory).GUID;

        /// Basic interface for attributes of data object.
        public static Guid IPMSDataAttributeGuid = typeof(IPMSDataAttribute).GUID;

        /// Basic interface for attribute values of data object attributes.
        public static Guid IPMSDataAttributeValueGuid = typeof(IPMSDataAttributeValue).GUID;

        /// Channel for full support for bulk data.
        public static Guid IPMSBulkDataGuid = typeof(IPMSBulkData).GUID;

        /// Channel for full support for clustered bulk data.
        public static Guid IPMSBulkDataClusterGuid = typeof(IPMSBulkDataCluster).GUID;

        /// Channel for full support of ordered collections.
        public static Guid IPMSOrderedCollectionGuid = typeof(IPMSOrderedCollection).GUID;

        /// Interface for accessing collection items
        public static Guid IPMSEnumeratorGuid = typeof(IPMSEnumerator).GUID;

        /// Interface for accessing hierarchy data object
        public static Guid IPMSHierarchicalDataObjectGuid = typeof(IPMSHierarchicalDataObject).GUID;

        /// Interface for accessing persistent data object 
        public static Guid IPMSPersistentDataObjectGuid = typeof(IPMSPersistentDataObject).GUID;

        /// <summary>
        /// Each GUID field is read from its interface's Type.GUID during static initialization,
        /// which takes the interface's GuidAttribute when it has one. Field initializers run in
        /// textual order, and initialized = Init() comes before all of the GUID fields, so Init
        /// runs before any of them is assigned and must not read them.
        /// </summary>
        public static Guid IPMSDataObjectTypeDefinitionGuid =
            typeof(IPMSDataObjectTypeDefinition).GUID;

        public static Guid IPMSDataAttributeDefinitionGuid =
            typeof(IPMSDataAttributeDefinition).GUID;

        public static Guid IPMSDataDictionaryGuid =
            typeof(IPMSDataDictionary).GUID;

        public static Guid IPMSDataDictionaryFactoryGuid =
            typeof(IPMSDataDictionaryFactory).GUID;

        public static Guid IPMSDataRepositoryConnectionGuid =
            typeof(IPMSDataRepositoryConnection).GUID;

        public static Guid IPMSDataRepositoryGuid =
            typeof(IPMSDataRepository).GUID;

        public static Guid IPMSDataSinkGuid =
            typeof(IPMSDataSink).GUID;

        public static Guid IPMSDataSourceGuid =
            typeof(IPMSDataSource).GUID;

        public static Guid IPMSDataSourceConnectionGuid =
            typeof(IPMSDataSourceConnection).GUID;

        public static Guid IPMSDataSinkConnectionGuid =
            typeof(IPMSDataSinkConnection).GUID;

        public static Guid IPMSDataQueryExpressionFactoryGuid =
            typeof(IPMSDataQueryExpressionFactory).GUID;

        public static Guid IPMSDataQueryGuid =
            typeof(IPMSDataQuery).GUID;

        public static Guid IPMSDataQueryExpressionGuid =
            typeof(IPMSDataQueryExpression).GUID;

        public static Guid IPMSDataSortAttributeGuid =
            typeof(IPMSDataSortAttribute).GUID;

        public static Guid IPMSDataAttributeNotifyGuid =
            typeof(IPMSDataAttributeNotify).GUID;

        public static Guid IPMSDataAttributeTransientNotifyGuid =
            typeof(IPMSDataAttributeTransientNotify).GUID;

        public static Guid IPMSNestedDataObjectNotifyGuid =
            typeof(IPMSNestedDataObjectNotify).GUID;

        public static Guid IPMSNestedDataObjectTransientNotifyGuid =
            typeof(IPMSNestedDataObjectTransientNotify).GUID;

        /// <summary>
        /// Streaming interface
        /// </summary>
        public static Guid IPMSSequentialStreamGuid = typeof(IPMSSequentialStream).GUID;

        public static Guid IPMSPerformerFactoryGuid =
            typeof(IPMSPerformerFactory).GUID;

        public static Guid IPMSPerformerGuid =
            typeof(IPMSPerformer).GUID;

        public static Guid IPMSDataObjectConversionGuid =
            typeof(IPMSDataObjectConversion).GUID;

        public static Guid IPMSInteractiveJobUpdateGuid =
            typeof(IPMSInteractiveJobUpdate).GUID;

        public static Guid IPMSJobGuid =
            typeof(IPMSJob).GUID;

        public static Guid IPMSJobNotifyGuid =
            typeof(IPMSJobNotify).GUID;

        public static Guid IPMSJobQueueEligibleJobNotifyGuid =
            typeof(IPMSJobQueueEligibleJobNotify).GUID;

        public static Guid IPMSJobQueueGuid =
            typeof(IPMSJobQueue).GUID;

        public static Guid IPMSInteractiveGuid =
            typeof(IPMSInteractive).GUID;

        public static Guid IPMSJobSchedulerGuid =
            typeof(IPMSJobScheduler).GUID;

        public static Guid IPMSPerformerNotifyGuid =
            typeof(IPMSPerformerNotify).GUID;

        public static Guid IPMSPerformerProgressNotifyGuid =
            typeof(IPMSPerformerProgressNotify).GUID;

        public static Guid IPMSUserProgressNotifyGuid =
            typeof(IPMSUserProgressNotify).GUID;

        public static Guid IPMSGetDataDictionaryGuid =
            typeof(IPMSGetDataDictionary).GUID;

        public static Guid IPMSJobQueueNotifyGuid =
            typeof(IPMSJobQueueNotify).GUID;

        public static Guid IPMSJobSchedulerNotifyGuid =
            typeof(IPMSJobSchedulerNotify).GUID;



        public static Guid IPMSDataRepositoryFactoryGuid =
            typeof(IPMSDataRepositoryFactory).GUID;

        public static Guid IPMSDataObjectReadAccessGuid =
            typeof(IPMSDataObjectReadAccess).GUID;

        public static Guid IPMSServiceStatusGuid =
            typeof(IPMSServiceStatus).GUID;

        public static Guid IPMSServiceStatusNotifyGuid =
            typeof(IPMSServiceStatusNotify).GUID;

        public static Guid IPMSDataRepositoryNotifyGuid =
            typeof(IPMSDataRepositoryNotify).GUID;

        public static Guid IPMSDataRepositoryObjectTypeNotifyGuid =
            typeof(IPMSDataRepositoryObjectTypeNotify).GUID;

        public static Guid IPMSPrintPreviewProcessorGuid =
            typeof(IPMSPrintPreviewProcessor).GUID;

        public static Guid IPMSShortGuid =
            typeof(IPMSShort).GUID;

        public static Guid IPMSUnsignedShortGuid =
            typeof(IPMSUnsignedShort).GUID;

        public static Guid IPMSLongGuid =
            typeof(IPMSLong).GUID;

        public static Guid IPMSUnsignedLongGuid =
            typeof(IPMSUnsignedLong).GUID;

        public static Guid IPMSHyperGuid =
            typeof(IPMSHyper).GUID;

        public static Guid IPMSFloatGuid =
            typeof(IPMSFloat).GUID;

        public static Guid IPMSDoubleGuid =
            typeof(IPMSDouble).GUID;

        public static Guid IPMSStringGuid =
            typeof(IPMSString).GUID;

        public static Guid IPMSDataROIDGuid =
            typeof(IPMSDataROID).GUID;

        public static Guid IPMSByteArrayGuid =
            typeof(IPMSByteArray).GUID;

        public static Guid IPMSShortArrayGuid =
            typeof(IPMSShortArray).GUID;

        public static Guid IPMSUnsignedShortArrayGuid =
            typeof(IPMSUnsignedShortArray).GUID;

        public static Guid IPMSLongArrayGuid =
            typeof(IPMSLongArray).GUID;

        public static Guid IPMSUnsignedLongArrayGuid =
            typeof(IPMSUnsignedLongArray).GUID;

        public static Guid IPMSHyperArrayGuid =
            typeof(IPMSHyperArray).GUID;

        public static Guid IPMSFloatArrayGuid =
            typeof(IPMSFloatArray).GUID;

        public static Guid IPMSDoubleArrayGuid =
            typeof(IPMSDoubleArray).GUID;

        public static Guid IPMSStringArrayGuid =
            typeof(IPMSStringArray).GUID;

        public static Guid IPMSDataROIDArrayGuid =
            typeof(IPMSDataROIDArray).GUID;

        public static Guid IPMSDataObjectArrayGuid =
            typeof(IPMSDataObjectArray).GUID;

        public static Guid IPMSSurveyExNotifyGuid =
            typeof(IPMSSurveyExNotify).GUID;

        public static Guid IPMSConfigureFunctionNotifyGuid =
            typeof(IPMSConfigureFunctionNotify).GUID;

        public static Guid IPMSFSPControllerNotifyGuid =
            typeof(IPMSFSPControllerNotify).GUID;

        public static Guid IPMSParameterFunctionNotifyGuid =
            typeof(IPMSParameterFunctionNotify).GUID;

        public static Guid IPMSComponentControlNotifyGuid =
            typeof(IPMSComponentControlNotify).GUID;

        public static Guid IPMSComponentControlNotifyExGuid =
            typeof(IPMSComponentControlNotifyEx).GUID;

        public static Guid IPMSObjectBrokerGuid =
            typeof(IPMSObjectBroker).GUID;

        public static Guid IPMSConfigurationFunctionGuid =
            typeof(IPMSConfigureFunction).GUID;

        /// <summary>
        /// Built from the same interface type as IPMSConfigureFunctionNotifyGuid, so the two fields
        /// hold equal GUIDs and either name can be used.
        /// </summary>
        public static Guid IPMSConfigurationFunctionNotifyGuid =
            typeof(IPMSConfigureFunctionNotify).GUID;

        public static Guid IPMSFSPControllerGuid =
            typeof(IPMSFSPController).GUID;

        public static Guid IPMSParameterFunctionGuid =
            typeof(IPMSParameterFunction).GUID;

        public static Guid IPMSSurveyExGuid =
            typeof(IPMSSurveyEx).GUID;

        public static Guid IPMSTaskControlNotifyGuid =
            typeof(IPMSTaskControlNotify).GUID;

        public static Guid IPMSDataObjectDictionaryAccessGuid = typeof(IPMSDataObjectDictionaryAccess).GUID;

        public static Guid IPMSDataHierarchyMoveGuid = typeof(IPMSDataHierarchyMove).GUID;



        // Data Control supported by both DataAccess and COMM2Dotnet
        public static Guid IPMSDataControlGuid = typeof(IPMSDataControl).GUID;
        #endregion

        #endregion

        #region PUBLICMETHODPROTOTYPES

        /// <summary>
        /// Zeros the array of int ptrs
        /// </summary>
        /// <param name="arrayofIntPtrs">Array to be cleaned</param>
        public static void ZeroIntPtrArray(IntPtr[] arrayofIntPtrs)
        {
            // A null array throws NullReferenceException here; ReturnPureAsRequestedCOMInterfaces
            // checks for null before it calls this method.
            for (int i = 0; i < arrayofIntPtrs.Length; i++)
                arrayofIntPtrs[i] = IntPtr.Zero;
        }


        /// <summary>
        /// Explicit implementation, so it can be reached only through an IRuntimeDerive reference;
        /// it defers entirely to PureDotnetWrapperFactory.RuntimeDeriveComponentType.
        /// </summary>
        string IRuntimeDerive.GetRuntimeInfo(object obj)
        {
            return PureDotnetWrapperFactory.RuntimeDeriveComponentType(obj);
        }

        object IRuntimeDerive.GetDecoratedClassObject(string identifier, bool inProc)
        {
            // Same activation path as the public GetDecoratedClassIdentifier, including its null
            // result when the identifier resolves to no type.
            return GetDecoratedClassIdentifier(identifier,
                        inProc);
        }

        /// <summary>
        /// Checks the hresult and throws the right exception if the HRESULT is not a success code.
        /// </summary>
        /// <param name="COMHResult">Return HRESULT for the method invoked from a client
        /// </param>
        /// <exception cref="OutAlreadyPresentException">Thrown when the request item is already present on the underllying filtering method</exception>
        /// <exception cref="NotPresentException">Thrown when the request item is not present on the underllying filtering method</exception>
        /// <exception cref="NotEnoughResourcesException">Thrown when there are not enough resources for the underlying filtering method.</exception>
        /// <exception cref="InConstraintException">Thrown when there is constraint on the underlying filtering method.</exception>
        /// <exception cref = "NoConnectionException" > Thrown when there is are proper underlying connections established. </exception>
        /// <exception cref = "InProtectedException" > Thrown when the are attemps to access protected data. </exception>
        /// <exception cref = "FailException" > Thrown when there are unknown exceptions during the filtering exection.</exception>
        public static void ScreenHresultAndThrowException(int COMHResult)
        {
            // No caller text reaches this method, so message stays null. Each branch below
            // therefore uses its fallback text, and the InProtected branch passes null to its
            // exception.
            string message = null;
            // Only an exact zero returns quietly; every other value, positive ones included, ends
            // in an exception.
            if (COMHResult == SUCCESS)
                return;

            // Codes are compared one at a time. E_FAIL, SCU_E_WRONG_VERSION, SCU_E_CANCEL and
            // unknown codes have no branch and fall to the parameterless FailException. Example:
            // -2147188222 yields OutAlreadyPresentException with "Already Present exception
            // generated".
            if (COMHResult == SCU_E_OUT_ALREADY_PRESENT)
            {
                string primMessage = (message != null) ?
                    message : "Already Present exception generated";

                throw new OutAlreadyPresentException(primMessage);
            }
            else if (COMHResult == SCU_E_NOT_PRESENT)
            {
                string primMessage = (message != null) ?
                    message : "Not Present exception generated";

                throw new NotPresentException(primMessage);
            }
            else if (COMHResult == SCU_E_NOT_ENOUGH_RESOURCES)
            {
                string primMessage = (message != null) ?
                    message : "Not Enough resource exception generated";

                throw new NotEnoughResourcesException(primMessage);
            }
            else if (COMHResult == SCU_E_IN_CONSTRAINT)
            {
                string primMessage = (message != null) ?
                    message : "In constraint exception generated";

                throw new InConstraintException(primMessage);
            }
            else if (COMHResult == SCU_E_NO_CONNECTION)
            {
                string primMessage = (message != null) ?
                    message : "No Connection to peer exception generated";

                throw new NoConnectionException(primMessage);

            }
            else if (COMHResult == SCU_E_IN_PROTECTED)
                throw new InProtectedException(message);
            else
                throw new FailException();
        }

        /// <summary>
        /// Performs COM Initialization
        /// </summary>
        /// <returns></returns>
        private static bool Init()
        {

            // Serialized on the ComUtils Type object. If initialized is already true, the stored
            // value is returned without checking the flag file again.
            lock (typeof(ComUtils))
            {
                if (initialized)
                    return initialized;

                // A plain file-existence check; for example, a file named all_inproc under
                // SystemConstants.inProcFlagPath makes allInProcFlag true.
                allInProcFlag = inProcFlagExists(AllInprocFlags);

                // The record is built only when COMUTILS logging is on, so the StringBuilder is
                // not allocated otherwise. Appending the bool gives text such as "all_inproc =
                // True" framed by end-of-line markers.
                if (LogEvent.COMUTILS.isOn)
                {
                    StringBuilder logContext = new StringBuilder(1024);
                    logContext.Append(SystemConstants.eol);
                    logContext.Append(AllInprocFlags);
                    logContext.Append(" = ");
                    logContext.Append(allInProcFlag);
                    logContext.Append(SystemConstants.eol);
                    logContext.Append(SystemConstants.eol);

                    Log.LogInfo(LogEvent.COMUTILS, logContext.ToString());
                }

                // Set before returning; the field initializer then assigns the return value to
                // initialized again, so both assignments leave it true.
                initialized = true;

                return initialized;
            }
        }

        #region EXCEPTIONS

        /// <summary>
        /// Parses the exception
        /// </summary>
        /// <param name="exp"> Exception object to be parse</param>
        /// <returns> Return the parsed exception</returns>
        public static Exception ParseException(Exception exp)
        {
            // Null input skips all mapping and gets null back at the end instead of an exception.
            if (null != exp)
            {
                Exception comExp;

                int errCode;
                String message;

                // Works in two directions: a COMException becomes a typed managed exception that
                // keeps the original as its inner exception, and any other exception becomes a
                // COMException carrying the matching SCU HRESULT.
                COMException comException = (exp as COMException);

                if (comException != null) // COM Exception
                {
                    // Example: ErrorCode -2147188218 (SCU_E_WRONG_VERSION) gives
                    // WrongVersionException. A code with no branch, such as -2147221164, gives
                    // FailException whose message ends in HRESULT=0x80040154, because
                    // ToString("X") prints a negative int as its eight-digit two's-complement hex.
                    int hRes = comException.ErrorCode;
                    if (hRes == E_FAIL)
                        comExp = new FailException("Fail exception generated in com object", exp);
                    else if (hRes == SCU_E_CANCEL)
                        comExp = new CancelledException("Cancel exception generated in com object", exp);
                    else if (hRes == SCU_E_OUT_ALREADY_PRESENT)
                        comExp = new OutAlreadyPresentException(
                            "Already present exception generated in com object",
                            exp);
                    else if (hRes == SCU_E_IN_CONSTRAINT)
                        comExp = new InConstraintException(
                            "In constraint exception generated in com object",
                            exp);
                    else if (hRes == SCU_E_IN_PROTECTED)

                        comExp = new InProtectedException("In protected exception generated in com object",
                            exp);
                    else if (hRes == SCU_E_NO_CONNECTION)
                        comExp = new NoConnectionException(
                            "No connection exception generated in com object",
                            exp);
                    else if (hRes == SCU_E_NOT_ENOUGH_RESOURCES)
                        comExp = new NotEnoughResourcesException(
                            "Not enought resource exception generated in com object",
                            exp);
                    else if (hRes == SCU_E_NOT_PRESENT)
                        comExp = new NotPresentException(
                            "Not present exception generated in com object",
                            exp);
                    else if (hRes == SCU_E_WRONG_VERSION)
                        comExp = new WrongVersionException(
                            "Wrong Version exception generated in com object",
                            exp);
                    else
                        comExp = new Zentevik.EvvaVex.Public.Exceptions.
                            FailException("Unknown exception generated in com object HRESULT=0x" + comException.ErrorCode.ToString("X"), exp);

                }
                else
                {
                    // Type tests use "is", so a derived exception type takes the first branch of a
                    // base it matches. An exception that matches no branch maps to E_FAIL with the
                    // unknown-exception text.
                    if (exp is OutAlreadyPresentException)
                    {
                        errCode = SCU_E_OUT_ALREADY_PRESENT;
                        message = "Out already exception generated ";
                    }
                    else if (exp is NotPresentException)
                    {
                        errCode = SCU_E_NOT_PRESENT;
                        message = "Not present exception generated ";
                    }
                    else if (exp is NotEnoughResourcesException)
                    {
                        errCode = SCU_E_NOT_ENOUGH_RESOURCES;
                        message = "Not Enough resource exception generated ";
                    }
                    else if (exp is InConstraintException)
                    {
                        errCode = SCU_E_IN_CONSTRAINT;
                        message = "In Constraint exception generated ";
                    }
                    else if (exp is NoConnectionException)
                    {
                        errCode = SCU_E_NO_CONNECTION;
                        message = "No Connection exception generated ";
                    }
                    else if (exp is InProtectedException)
                    {
                        errCode = SCU_E_IN_PROTECTED;
                        message = "In Protected exception generated ";
                    }
                    else if (exp is WrongVersionException)
                    {
                        errCode = SCU_E_WRONG_VERSION;
                        message = "Wrong Version exception generated ";
                    }
                    else if (exp is CancelledException)
                    {
                        errCode = SCU_E_CANCEL;
                        message = "Cancel excpetion generated";
                    }
                    else
                    {
                        errCode = E_FAIL;

                        message = "Unknown exception generated ";
                    }

                    // With COMFAILEXCEPTION logging on, the original message and stack trace are
                    // appended, so the COMException sent to COM carries them. With that logging
                    // off, only the fixed text is sent.
                    if (LogEvent.COMFAILEXCEPTION.isOn)
                    {

                        StringBuilder sb = new StringBuilder();
                        sb.Append(message);
                        sb.Append("\n\t");
                        sb.Append(exp.Message);
                        sb.Append(exp.StackTrace);
                        message = sb.ToString();
                    }

                    // The SCU code becomes the COMException's ErrorCode, which is the HRESULT a
                    // COM caller receives when this exception is thrown out of a COM-visible
                    // method.
                    comExp = new COMException(message, errCode);
                }

                // Logged in both directions once the result exists. The result is returned, not
                // thrown, so each caller decides whether to throw it.
                if (LogEvent.COMFAILEXCEPTION.isOn)
                    Log.LogInfo(LogEvent.COMFAILEXCEPTION, "Exception :" + comExp.Message, comExp);

                return comExp;
            }

            return null;
        }

        /// <summary>
        /// Throws the shared not present COM exception.
        /// </summary>
        public static void ThrowNotPresentCOMException()
        {
            throw new COMException(notPresent.Message, notPresent.ErrorCode);
        }

        #endregion

        #region INTERFACECASTING

        /// <summary>
        /// C# SDK caller method to cast pure interfaces back to COMObjectsSLMI the object
        /// exhibits and filled with the resulting pointers. If the given pure Dotnet object doesn't not expose
        /// the interface instead of throwing exception it just return ZERO for the appropriate ComInterfaces array.
        /// </summary>
        /// <param name="pureObjects">The Dotnet Pure object to be pairted with the appropraite
        ///                                wrapper object based on requested InterfaceID.</param>
        /// <param name="iid">The requsted Interface ID to be paried up against.</param>
        /// <param name="comInterfaces">Array tha is filled with the resulting IUnknowns pointers.If any if the entry
        /// in the returned array is Zero that means the requested interface was not implemented by the pure dotnet objecs.</param>
        /// <exception cref="ArgumentException">thrown when the arguments supplied are failing the presrequisites.</exception>
        static public void ReturnPureAsRequestedCOMInterfaces(object[] pureObjects,
            Guid iid,
            IntPtr[] comInterfaces)
        {
            // If either array is null the call does nothing, and comInterfaces keeps its current
            // contents.
            if (null == comInterfaces || null == pureObjects)
                return;

            // Zeroed first so that every slot not filled below, whether past the shorter array or
            // after a failed cast, reads as IntPtr.Zero.
            ZeroIntPtrArray(comInterfaces); // Initialize the out params of the array

            // Only index pairs that exist in both arrays are processed. Example: with 3 objects
            // and 5 slots, at most slots 0 to 2 are filled, and slots 3 and 4 stay zero.
            int min = Math.Min(comInterfaces.Length, pureObjects.Length);

            for (int i = 0; i < min; i++)
            {
                // Only ArgumentException, which the casting helpers throw when the wrapper lacks
                // the interface, turns into a zero slot. Any other exception leaves the loop, and
                // slots filled before it keep their pointers.
                try
                {
                    // A null object leaves its slot zero without an exception. A filled slot holds
                    // a reference that the caller must release, for example with ReleaseArray.
                    returnPureAsRequestedCOMInterface(pureObjects[i],
                        iid,
                        out comInterfaces[i]);
                }
                catch (ArgumentException)
                {
                    comInterfaces[i] = IntPtr.Zero;
                }
            }

        }
        #endregion

        /// <summary>
        /// Calls Release on the each IntPtr's pointer in the supplied array.
        /// </summary>
        /// <param name="inArray">Array of ComIntPtr whose ref count are to be
        /// decremented.</param>
        /// 
        static public void ReleaseArray(IntPtr[] inArray)
        {
            // A null array is ignored, and Release skips zero entries, so an array partly filled
            // by ReturnPureAsRequestedCOMInterfaces can be passed whole.
            if (inArray == null)
                return;

            for (int i = 0; i < inArray.Length; i++)
            {
                Release(inArray[i]);
            }
        }

        #region FLAGS

        /// <summary>
        /// Determine whether IPMS has to be started or not.
        /// </summary>
        /// <returns>Determine value of ForceIPMS flag.</returns>
        public static bool ForceIPMS()
        {
            // Fixed at false; no flag file or setting is consulted.
            return false;
        }

        /// <summary>
        /// Determine whether or not a method has to be logged.
        /// </summary>
        public static bool EntryExitLogging(String interfaceName)
        {
            // The cache is read without taking the lock; only the insert below is locked.
            // Hashtable supports reads alongside one writer, and the lock keeps writers to one at
            // a time.
            object Enable = logFlags[interfaceName];
            if (Enable == null)
            {
                // Example: for interface name IPMSJob, a file IPMSJob_ison under debugOnOffPath
                // turns logging on. Otherwise logging is on only when COMCALLSTRACER is on and no
                // IPMSJob_isoff file exists.
                Enable = ((File.Exists(SystemConstants.debugOnOffPath + SystemConstants.fileSeparator + interfaceName + "_ison")) ||
                    (LogEvent.COMCALLSTRACER.isOn && !File.Exists(SystemConstants.debugOnOffPath + SystemConstants.fileSeparator + interfaceName + "_isoff"))) ? True : False;
                lock (logFlags)
                {
                    // Two threads that miss the cache together both compute and store the value;
                    // the later store replaces the earlier one with a result from the same file
                    // checks.
                    logFlags[interfaceName] = Enable;
                }
            }
            return (bool)Enable;
        }

        /// <summary>
        /// Writes only when COMCALLSTRACER is on and does not consult EntryExitLogging or its
        /// per-interface files.
        /// </summary>
        public static void LogEntry(string assemblyName, string typeName, string logMesg)
        {
            if (LogEvent.COMCALLSTRACER.isOn)
            {
                StringBuilder dbg = new StringBuilder();
                dbg.Append(" Entring the method: ");
                // Keeps the text after the last dot as the method name. Example: "IPMSJob.Start"
                // gives "Start"; with no dot, LastIndexOf returns -1 and the whole string is kept.
                dbg.Append(logMesg.Substring(logMesg.LastIndexOf(".") + 1));

                dbg.Append("\n\tDetails: ");
                dbg.Append(" Contained Assembly: ");
                // Cuts the assembly name at its first comma, so "MyAssembly, Culture=neutral"
                // becomes "MyAssembly". A name without a comma gives IndexOf -1, and Substring
                // then throws ArgumentOutOfRangeException.
                dbg.Append(assemblyName.Substring(0, assemblyName.IndexOf(",")));
                dbg.Append("  Generated Class: ");
                dbg.Append(typeName);
                dbg.Append(" Interface and method being called : ");
                dbg.Append(logMesg);

                Log.LogInfo(LogEvent.COMCALLSTRACER, dbg.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Throws an ArgumentException when the source IID differs from the required IID.
        /// </summary>
        public static void CheckGUIDAndThrowException(Guid iidSource, Guid iidRequired)
        {
            // Compares the two GUIDs by value. On a mismatch, the ArgumentException message gives
            // both in the default hyphenated form.
            if (!iidSource.Equals(iidRequired))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Source IID [");
                sb.Append(iidSource.ToString());
                sb.Append("] Doesn't match with the required IID [");
                sb.Append(iidRequired.ToString());
                sb.Append("]");
                throw new ArgumentException(sb.ToString());
            }
        }

        /// <summary>
        /// Unlike LogEntry, a non-null exception forces the record to be written even when
        /// COMCALLSTRACER is off, and the exception's stack trace is added to it.
        /// </summary>
        public static void LogExit(string assemblyName, string typeName, string logMesg, Exception exp)
        {
            bool isLoggingCalled = LogEvent.COMCALLSTRACER.isOn || null != exp;

            if (isLoggingCalled)
            {
                StringBuilder dbg = new StringBuilder();
                dbg.Append(" Leaving the method: ");

                if (exp != null)
                    dbg.Append("\n\t----  EXITED WITH EXCEPTION OCCURED IN METHOD   ----\n");

                // Cuts the method name and the assembly name the same way as LogEntry, so
                // assemblyName here also needs a comma.
                dbg.Append(logMesg.Substring(logMesg.LastIndexOf(".") + 1));

                dbg.Append("\n\tDetails: ");
                dbg.Append(" Contained Assembly: ");
                dbg.Append(assemblyName.Substring(0, assemblyName.IndexOf(",")));
                dbg.Append("  Generated Class: ");
                dbg.Append(typeName);
                dbg.Append(" Interface and method was called : ");
                dbg.Append(logMesg);
                if (exp != null)
                {
                    dbg.Append("\n");
                    dbg.Append(exp.StackTrace);
                }
                // The exception, which is null on a normal exit, is also passed to the logger
                // along with the text.
                Log.LogInfo(LogEvent.COMCALLSTRACER, dbg.ToString(), exp);
            }
        }

        /// <summary>
        /// Returns OLE class context flag for the current object instance creation.
        /// Used by CoCreateinstance method.
        /// </summary>
        ///  <returns>class context flags</returns>
        ///  <param name="inProc">in process flag</param>
        ///  <param name="identifier">type identifier</param>
        // Determine what kinda CreateInstance to do based on COMOutProc flag
        private static uint GetClassContext(bool inProc, string identifier)
        {
            // Check to see if Wall overrides are in place
            //
            uint ctxtOverride
                = (uint)Wall.RootGetInt("COMOutProc", identifier, 0);
            // determine standard creation context
            //
            uint ctxtFlags = inProc ?
                clsCTXInProcServer | clsCTXLocalServer : clsCTXLocalServer;

            // determine if conversion has to be overriden.
            bool overridden = (ctxtOverride != 0 && ctxtFlags != ctxtOverride);

            // Example: inProc true gives 0x1 | 0x4 = 0x5, and false gives 0x4. A Wall COMOutProc
            // value of 0 keeps that result. A value of 4 with inProc true replaces 0x5 with 0x4
            // and counts as overridden. A value equal to the computed flags changes nothing and is
            // not tagged. The override is used exactly as read.
            if (overridden)
                ctxtFlags = ctxtOverride;

            // Log 
            if (LogEvent.COMUTILS.isOn)
            {
                // The message is built only while COMUTILS logging is on.
                StringBuilder msg = new StringBuilder();
                if (overridden)
                    msg.Append("WallOverride ");
                msg.Append("creating ");
                msg.Append(identifier);
                msg.Append(" in creation context");

                // Names the bits for the log: 0x5 logs "clsCTXInProcServer | clsCTXLocalServer",
                // 0x4 logs "clsCTXLocalServer", and an override with neither bit set logs no
                // context name.
                if ((ctxtFlags & clsCTXInProcServer) == clsCTXInProcServer)
                {
                    msg.Append(" clsCTXInProcServer");
                    if ((ctxtFlags & clsCTXLocalServer) == clsCTXLocalServer)
                        msg.Append(" | clsCTXLocalServer");
                }
                else if ((ctxtFlags & clsCTXLocalServer) == clsCTXLocalServer)
                {
                    msg.Append(" clsCTXLocalServer");
                }

                if (LogEvent.COMUTILS.isOn)
                    Log.LogInfo(LogEvent.COMUTILS, msg.ToString());
            }
            // coCreateInstance passes this value unchanged to CoCreateInstance as dwClsContext.
            return ctxtFlags;
        }

        #region INPROCFLAGSEARCH
        // Checks to see if a user wants something to be created
        // in InProc mode.
        static bool inProcFlagExists(string name)
        {
            // check for the wall enforcement of inProc objec activation.
            return File.Exists(SystemConstants.inProcFlagPath +
                SystemConstants.fileSeparator + name);
        }
        #endregion
        #region COCREATION

        /// <summary>
        /// The heart and soul of the underlying method that wraps inproc and outproc creation
        /// of the COM object.
        /// </summary>
        /// <param name="clsid"></param>
        /// <param name="progId"></param>
        /// <param name="inproc"></param>
        /// <param name="iid"></param>
        /// <returns></returns>
        public static object coCreateInstance(Guid clsid,
            string progId,
            bool inproc,
            Guid iid)
        {
            // The Wall lookup is keyed by the identifier string, so a COMOutProc override
            // registered under the ProgID or type name passed in applies to this creation.
            uint ctxt = GetClassContext(inproc, progId);

            try
            {
                // No outer object, so the instance is not aggregated. The result is whatever
                // interface riid asks for; GetDecoratedClassIdentifier passes IID_IUNKNOWN.
                return CoCreateInstance(clsid,
                    null,
                    ctxt,
                    iid);
            }
            catch (COMException e)
            {
                // Example: an HRESULT of -2147221164 produces "COM Creation failed with HRESULT:
                // 80040154", with no 0x prefix in this message.
                string msg = "COM Creation failed with HRESULT: " +
                    e.ErrorCode.ToString("X");

                if (LogEvent.COMFAILEXCEPTION.isOn)
                    Log.LogInfo(LogEvent.COMFAILEXCEPTION, msg, e);

                // Only COMException is converted, and the original is kept as the inner exception;
                // any other exception from the call passes through unchanged.
                throw new Zentevik.EvvaVex.Public.Exceptions.FailException(msg, e);
            }
        }

        /// <summary>
        /// This method only interprets the any input given in COM identifer and thoerotically
        /// uses mechanisms to find the actual class type for given identifier. After it knows the
        /// actual class type it invokes underlying coCreateInstance method which the runs
        /// its own checks for inproc, outProc flag checks etc. The outcome of the coCreateInstance
        /// invocation could be null which is acceptable behavior of the underlying system for the
        /// given COM identifier.
        /// </summary>
        /// <param name="identifier">Non Null identifier of the COM object in any possible form.</param>
        /// <param name="inProc">The provided inProcFlags to be honored while activating the class using the
        /// .NET CoCreation mechanism.</param>
        /// <returns>An instance of COM wrapper object fo the given COM identifier else NULL as per underlying anomoly.</returns>
        /// <exception cref="FailException">Thrown when anything fails while attmpting
        /// to create an wrapper instance for the given class.</exception>
        public static object GetDecoratedClassIdentifier(string identifier, bool inProc)
        {
            // Stays null when no type can be resolved, so callers receive null rather than an
            // exception in that case.
            object result = null;

            try
            {
                // Resolution order: a .NET type name first, then a registered ProgID, then a
                // CLSID, tried only when the text parses as a GUID. GetTypeFromCLSID returns a
                // type for any CLSID, so an unregistered one fails later in coCreateInstance as
                // FailException.
                Type type = Type.GetType(identifier);
                if (type == null)
                {
                    type = Type.GetTypeFromProgID(identifier);
                    // IsInvalidGuid guards the Guid constructor, which would throw FormatException
                    // on text that is not a GUID. Example: "Some.ProgId" that is neither a
                    // loadable type nor a registered ProgID stays unresolved, and null is
                    // returned.
                    if (type == null && !IsInvalidGuid(identifier))
                    {

                        type = Type.GetTypeFromCLSID(new
                            Guid(identifier));
                    }
                }

                // The identifiers listed below get inProc false whatever the caller asked, so
                // GetClassContext gives local-server context 0x4 unless a Wall override says
                // otherwise.
                if (type != null)
                {
                    // Tracer related classes are always created out-proc.
                    bool isTracerIdentifier = (
                        identifier.Equals("CPMSDataRepository.EVDB.EVM") ||
                        identifier.Equals("CPMSDummyConvertor.EVM") ||
                        identifier.Equals("CPMSFakeMRConvertor.EVM") ||
                        identifier.Equals("CPMSSWProcessImage.EVM") ||
                        identifier.Equals("CPMSExportTestProcessor.EVM") ||
                        identifier.Equals("CPMSFusionExportTestProcessor.EVM"))
                        ;

                    // type.GUID supplies the CLSID. The identifier, not the CLSID, keys the Wall
                    // override lookup and appears in the log text.
                    result = coCreateInstance(type.GUID,
                        identifier,
                        inProc && (!isTracerIdentifier),
                        IID_IUNKNOWN);
                }
                else
                {
                    // Logging is the only effect of an unresolved identifier; the method still
                    // returns null.
                    if (LogEvent.COMFAILEXCEPTION.isOn)
                        Log.LogInfo(LogEvent.COMFAILEXCEPTION,
                            "The class type for given COM Identifier: " + identifier + " is null");
                }

            }
            catch (Exception exp)
            {
                // Logs and rethrows with "throw;", which keeps the original stack trace, whether
                // the failure came from type resolution or from coCreateInstance.
                if (LogEvent.COMFAILEXCEPTION.isOn)
                    Log.LogInfo(LogEvent.COMFAILEXCEPTION,
                        "Co Creation with COM identifier: " +
                        identifier + "failed", exp);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Returns true for text that Guid.TryParse rejects; TryParse accepts the usual GUID forms
        /// with or without braces or hyphens.
        /// </summary>
        private static bool IsInvalidGuid(string guid)
        {
            Guid parsed;
            return !Guid.TryParse(guid, out parsed);
        }

        /// <summary>
        /// Surrogate method for the COM world to call when it attempts to cast the com interfaces pointer to 
        /// the desired interfaces.
        /// </summary>
        /// <param name="pureInterface">The source dotnet object to be wrapped.</param>
        /// <param name="riid">Interface ID to be queried against.</param>
        /// <returns>The casted interface object.</returns>
        static private object returnPureAsRequestedCOMObject(
            object pureInterface, Guid riid)
        {
            // A null input returns null. A non-null input either returns a wrapper that supports
            // riid or throws ArgumentException, never null.
            if (pureInterface != null)
            {
                // ComWrapperFactory supplies the COM-visible wrapper for the .NET object, and
                // SupportsInterface then probes that wrapper with QueryInterface.
                object sourceObject = ComWrapperFactory.GetWrapperForObject(pureInterface);

                if (sourceObject != null && SupportsInterface(sourceObject, riid))
                    return sourceObject;

                // If it could not satisfy the crietria the add the log
                // return null.
                if (LogEvent.UNKNOWN.isOn && sourceObject != null)
                {
                    // The diagnostic is built only when UNKNOWN logging is on and a wrapper
                    // exists; a null wrapper goes straight to the exception.
                    StringBuilder dbg = new StringBuilder();
                    dbg.Append("Class <");
                    dbg.Append(sourceObject.GetType().FullName);
                    dbg.Append("> doesn't support requested interface: ");
                    dbg.Append(riid);

                    if (LogEvent.UNKNOWN.isOn)
                        Log.LogInfo(LogEvent.UNKNOWN, dbg.ToString());

                }
                // No short circuting, allow to generate the exception below.
                StringBuilder sb = new StringBuilder();
                // This ArgumentException is the one ReturnPureAsRequestedCOMInterfaces catches to
                // leave a slot zero.
                sb.Append("ComWrapper obtained is null");
                sb.Append(" or iid's doesn't match in ComUtils: ");
                sb.Append(" returnPureAsRequestedCOMObject() ");
                sb.Append("method");
                throw new ArgumentException(sb.ToString());
            }
            else
                return null;
        }

        /// <summary>
        /// Internal method to cast the decorated to the pure inteface.
        /// </summary>
        /// <param name="pureDotnetInterface">Pure Dotnet based object.</param>
        /// <param name="riid"> The interface ID to be searched against</param>
        /// <param name="ppUnkOut"> The out param is the IntPtr of the wrapper for the right instance.
        /// </param>

        public static void returnPureAsRequestedCOMInterface(object pureDotnetInterface,
            Guid riid,
            out IntPtr ppUnkOut)
        {
            // Set first so that every early return and every throw leaves the out value at zero.
            ppUnkOut = IntPtr.Zero;

            if (pureDotnetInterface != null)
            {

                object sourceObject = returnPureAsRequestedCOMObject(pureDotnetInterface, riid);

                if (sourceObject != null)
                {

                    IntPtr sourceObjectPtr = IntPtr.Zero;
                    // GetIUnknownForObject adds one reference, which is released right after
                    // QueryInterface. QueryInterface adds its own reference on the returned
                    // pointer, so the one reference left is held by ppUnkOut for the caller to
                    // release.
                    IntPtr unkObjPtr = GetIUnknownForObject(sourceObject);

                    // The HRESULT is not inspected; success is judged afterwards by whether the
                    // out pointer is non-zero.
                    Marshal.QueryInterface(unkObjPtr,
                            ref riid,
                            out sourceObjectPtr);

                    Release(unkObjPtr);

                    if (!sourceObjectPtr.Equals(IntPtr.Zero))
                    {
                        ppUnkOut = sourceObjectPtr;
                        return;
                    }

                    // Reached when the wrapper passed SupportsInterface but this QueryInterface
                    // produced no pointer. The method then logs and throws ArgumentException, with
                    // ppUnkOut still zero.
                    if (LogEvent.UNKNOWN.isOn && sourceObject != null)
                    {
                        StringBuilder dbg = new StringBuilder();
                        dbg.Append("Class <");
                        dbg.Append(sourceObject.GetType().FullName);
                        dbg.Append("> doesn't support requested ");
                        dbg.Append("interface: ");
                        dbg.Append(riid);

                        if (LogEvent.UNKNOWN.isOn)
                            Log.LogInfo(LogEvent.UNKNOWN, dbg.ToString());
                    }
                    // No short circuiting, system whats exception.
                    throw new ArgumentException("Returned COM object for the " +
                        "given pure Dotnet object is null");
                }
                else
                    Log.LogDebug(LogEvent.COMCALLSTRACER, "COM interface obtainted is null ::::::::::::::");
            }
            else
                Log.LogDebug(LogEvent.COMCALLSTRACER, "Pure object itself is null ::::::::::::::");
        }
        #endregion
        #endregion

        #region COMMANDSADAPTER

        #region CheckObjectIsSame

        /// <summary>
        /// Carries the inputs and the result of an identity check to the MTA thread.
        /// CheckObjectIsSame sets obj1 and obj2 before PerformTask and reads equal after it.
        /// </summary>
        internal sealed class CheckObjectIsSameTask : EvvaVex.Private.Base.Utilities.Threading.Task
        {
            internal object obj1;
            internal object obj2;
            internal bool equal;

            /// <summary>
            /// Applies COM identity: two references are the same object when their IUnknown
            /// pointers are equal. Each pointer is released right after it is taken, so only
            /// addresses are compared and no reference is kept. Example: both null gives Zero ==
            /// Zero, which is true; one null gives false.
            /// </summary>
            internal static bool CheckObjectIsSame(object obj1, object obj2)
            {
                IntPtr ptr1 = IntPtr.Zero;
                if (obj1 != null)
                {
                    ptr1 =
                        Marshal.GetIUnknownForObject(obj1);
                    Marshal.Release(ptr1);
                }
                IntPtr ptr2 = IntPtr.Zero;
                if (obj2 != null)
                {
                    ptr2 =
                        Marshal.GetIUnknownForObject(obj2);
                    Marshal.Release(ptr2);
                }
                return (ptr1 == ptr2);
            }

            /// <summary>
            /// A failure is logged as a warning and reported as not equal instead of being thrown.
            /// </summary>
            public override void Run()
            {
                try
                {
                    equal = CheckObjectIsSame(obj1, obj2);
                }
                catch (Exception exp)
                {
                    Log.LogWarning(LogEvent.UNKNOWN, "CheckObjectIsSame failed", exp);
                    equal = false;
                }
            }
        }

        /// <summary>
        /// On an MTA thread the check runs directly. From any other thread it goes through
        /// MtaThreadUtil.PerformTask, so the pointers are taken in the MTA. Only the task path
        /// catches exceptions and turns them into false.
        /// </summary>
        public static bool CheckObjectIsSame(object obj1,
            object obj2)
        {
            if (MtaThreadUtil.InMTAThread())
                return CheckObjectIsSameTask.CheckObjectIsSame(obj1, obj2);
            else
            {
                CheckObjectIsSameTask task = new CheckObjectIsSameTask();
                task.obj1 = obj1;
                task.obj2 = obj2;
                MtaThreadUtil.PerformTask(task);
                return task.equal;
            }
        }

        /// <summary>
        /// Hashes the identity IUnknown address, so two references for which CheckObjectIsSame is
        /// true get the same hash. A null object gives the hash of IntPtr.Zero, and
        /// ReleaseForIdentity skips that zero pointer.
        /// </summary>
        public static int GetHashCode(object aComObject)
        {
            IntPtr iunknown = GetIUnknownForObjectForIdentity(aComObject);

            int hashCode = iunknown.GetHashCode();

            // Returns the reference added while taking the pointer, so computing the hash leaves
            // the reference count unchanged.
            ReleaseForIdentity(iunknown);

            return hashCode;
        }

        #endregion

        #region GetIUnknownForObject

        /// <summary>
        /// A zero pointer maps to null instead of reaching Marshal.GetObjectForIUnknown, which does
        /// not accept it.
        /// </summary>
        public static object GetObjectForIUnknown(IntPtr pUnk)
        {
            object value;
            if (pUnk != IntPtr.Zero)
                value = Marshal.GetObjectForIUnknown(pUnk);
            else
                value = null;
            return value;
        }

        /// <summary>
        /// The returned pointer carries an added reference and should be paired with Release. Null
        /// gives IntPtr.Zero, which Release treats as a no-op.
        /// </summary>
        public static IntPtr GetIUnknownForObject(object pObj)
        {
            IntPtr ptr;
            if (pObj != null)
                ptr = Marshal.GetIUnknownForObject(pObj);
            else
                ptr = IntPtr.Zero;
            return ptr;
        }

        /// <summary>
        /// Returns the new reference count from Marshal.Release, or 0 for a zero pointer without
        /// calling it.
        /// </summary>
        public static int Release(System.IntPtr pUnk)
        {
            return (pUnk == IntPtr.Zero) ? 0 : Marshal.Release(pUnk);
        }

        #endregion

        #region GetIUnknownForObjectsForIdentity

        /// <summary>
        /// Single-object task run on the MTA thread. After a failure pComIntPtr is IntPtr.Zero, and
        /// GetIUnknownForObjectForIdentity passes that on unchanged.
        /// </summary>
        internal sealed class GetIUnknownForObjectTask : EvvaVex.Private.Base.Utilities.Threading.Task
        {
            internal object comObject;
            internal IntPtr pComIntPtr;
            public override void Run()
            {
                try
                {
                    pComIntPtr = Marshal.GetIUnknownForObject(comObject);
                }
                catch (Exception exp)
                {
                    Log.LogWarning(LogEvent.UNKNOWN,
                        "GetIUnknownForObject failed", exp);
                    pComIntPtr = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Batch task: fills the first nrOfElements slots of pComIntPtrs from comObjects. It writes
        /// Zero for null objects and for objects whose pointer could not be taken, and continues
        /// after a failure.
        /// </summary>
        internal sealed class GetIUnknownForObjectsTask : EvvaVex.Private.Base.Utilities.Threading.Task
        {
            internal object[] comObjects;
            internal IntPtr[] pComIntPtrs;
            internal int nrOfElements;
            public override void Run()
            {
                for (int i = 0; i < nrOfElements; i++)
                {
                    try
                    {
                        if (comObjects[i] != null)
                            pComIntPtrs[i] = Marshal.GetIUnknownForObject(comObjects[i]);
                        else
                            pComIntPtrs[i] = IntPtr.Zero;
                    }
                    catch (Exception exp)
                    {
                        Log.LogWarning(LogEvent.UNKNOWN,
                            "GetIUnknownForObject failed", exp);
                        pComIntPtrs[i] = IntPtr.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Results go into the caller's mtaIntPtrs. Every slot is zeroed first, so slots from
        /// nrOfElements on stay zero. nrOfElements must not exceed the length of either array. Each
        /// non-zero slot holds a reference to return through ReleaseForIdentity with the same array
        /// and count.
        /// </summary>
        public static void GetIUnknownForObjectsForIdentity(object[] pObjs,
            int nrOfElements,
            IntPtr[] mtaIntPtrs)
        {
            int i;
            for (i = 0; i < mtaIntPtrs.Length; i++)
                mtaIntPtrs[i] = IntPtr.Zero;
            // On an MTA thread, a failing object throws out of this loop; the task path instead
            // logs the failure and leaves that slot zero.
            if (MtaThreadUtil.InMTAThread())
            {
                for (i = 0; i < nrOfElements; i++)
                    if (pObjs[i] != null)
                        mtaIntPtrs[i] =
                            Marshal.GetIUnknownForObject(pObjs[i]);
                    else
                        mtaIntPtrs[i] = IntPtr.Zero;
            }
            else
            {
                GetIUnknownForObjectsTask task = new GetIUnknownForObjectsTask();
                task.comObjects = pObjs;
                task.nrOfElements = nrOfElements;
                task.pComIntPtrs = mtaIntPtrs;
                // The task was given the caller's own array, so it writes into mtaIntPtrs directly
                // and nothing needs to be copied back.
                MtaThreadUtil.PerformTask(task);
            }
        }

        /// <summary>
        /// Null gives IntPtr.Zero. Otherwise the pointer is taken on an MTA thread, directly or
        /// through GetIUnknownForObjectTask, and carries one reference that the caller returns with
        /// ReleaseForIdentity.
        /// </summary>
        public static IntPtr GetIUnknownForObjectForIdentity(object pObj)
        {
            System.IntPtr iUnknown = IntPtr.Zero;
            if (pObj != null)
            {
                if (MtaThreadUtil.InMTAThread())
                    iUnknown = Marshal.GetIUnknownForObject(pObj);
                else
                {
                    GetIUnknownForObjectTask task =
                        new GetIUnknownForObjectTask();
                    task.comObject = pObj;
                    MtaThreadUtil.PerformTask(task);
                    iUnknown = task.pComIntPtr;
                }
            }
            return iUnknown;
        }

        #endregion

        #region ReleaseForIdentity

        /// <summary>
        /// Releases the non-zero pointers among the first nrOfElements entries on the MTA thread,
        /// and logs a failure as a warning instead of throwing it.
        /// </summary>
        internal sealed class ReleasesTask : EvvaVex.Private.Base.Utilities.Threading.Task
        {
            internal IntPtr[] pComIntPtrs;
            internal int nrOfElements;
            public override void Run()
            {
                try
                {
                    for (int i = 0; i < nrOfElements; i++)
                        if (pComIntPtrs[i] != IntPtr.Zero)
                            Marshal.Release(pComIntPtrs[i]);
                }
                catch (Exception exp)
                {
                    Log.LogWarning(LogEvent.UNKNOWN,
                        "Release failed for IntPtr", exp);
                }
            }
        }

        /// <summary>
        /// Sends back Marshal.Release's result in iRefCount, or -1 when the release threw, so
        /// ReleaseForIdentity can return -1 on the non-MTA path.
        /// </summary>
        internal sealed class ReleaseTask : EvvaVex.Private.Base.Utilities.Threading.Task
        {
            internal IntPtr pComIntPtr;
            internal int iRefCount;
            public override void Run()
            {
                try
                {
                    iRefCount = Marshal.Release(pComIntPtr);
                }
                catch (Exception exp)
                {
                    Log.LogWarning(LogEvent.UNKNOWN,
                        "Release failed for IntPtr", exp);
                    iRefCount = -1;
                }
            }
        }

        /// <summary>
        /// Counterpart of GetIUnknownForObjectsForIdentity: releases the first length entries,
        /// skipping zero slots, directly on an MTA thread or through ReleasesTask otherwise.
        /// </summary>
        public static void ReleaseForIdentity(System.IntPtr[] pUnks, int length)
        {
            if (MtaThreadUtil.InMTAThread())
            {
                for (int i = 0; i < length; i++)
                    if (pUnks[i] != IntPtr.Zero)
                        Marshal.Release(pUnks[i]);
            }
            else
            {
                ReleasesTask task = new ReleasesTask();
                task.pComIntPtrs = pUnks;
                task.nrOfElements = length;
                MtaThreadUtil.PerformTask(task);
            }
        }

        /// <summary>
        /// Returns 0 for a zero pointer, the new reference count otherwise, or -1 when a release on
        /// the task path failed.
        /// </summary>
        public static int ReleaseForIdentity(System.IntPtr pUnk)
        {
            int ret = 0;
            if (pUnk != IntPtr.Zero)
            {
                if (MtaThreadUtil.InMTAThread())
                {
                    ret = Marshal.Release(pUnk);
                }
                else
                {
                    ReleaseTask task = new ReleaseTask();
                    task.pComIntPtr = pUnk;
                    MtaThreadUtil.PerformTask(task);
                    ret = task.iRefCount;
                }
            }
            return ret;
        }

        #endregion

        #endregion

        /// <summary>
        /// Copies Environment.StackTrace into a string and searches it for the ComWrapperFactory
        /// text. Any frame on the stack that mentions it makes the result false; a stack without it
        /// gives true.
        /// </summary>
        public static bool callContextIsExternalCOMActivation()
        {
            string stackTrace;
            using (StringWriter sw = new StringWriter())
            {
                sw.Write(Environment.StackTrace);
                sw.Flush();
                stackTrace = sw.ToString();
            }

            // LastIndexOf returns -1 only when the text appears nowhere in the trace, so the
            // position of a match does not matter.
            return stackTrace.LastIndexOf(COMWRAPPERFACTORY) == -1;

        }

        /// <summary>
        /// ManagedlogError proving generic error handling for the underlying handlers.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Exception LogUnexpectedError(Exception t, bool logBaseException)
        {
            // Recurses into the inner exception first with logBaseException true, so inner
            // exceptions are logged before outer ones. Example: A wrapping B wrapping C logs C,
            // then B, then A, plus any base-exception entries added below.
            if (t.InnerException != null)
                LogUnexpectedError(t.InnerException, true);

            if (logBaseException)
            {
                // For a FailException, GetBaseException follows InnerException to the innermost
                // exception, which is logged again. Passing false stops that call from doing its
                // own base lookup.
                if (t is FailException)
                {
                    FailException fExp = (FailException)t;
                    Exception eBase = fExp.GetBaseException();
                    if (eBase != null)
                        LogUnexpectedError(eBase, false);
                }

            }
            // Logged as non-recoverable on every call; the stack trace is added only when UNKNOWN
            // logging is on.
            Log.LogNonRecoverableError(LogEvent.UNKNOWN, "Error thrown by underlying implementation. " +
                "", t);
            if (LogEvent.UNKNOWN.isOn)
                Log.LogStackTrace(LogEvent.UNKNOWN, t);

            // The returned COMException keeps t's message and has t as its inner exception. Its
            // HRESULT is COMException's default rather than an SCU code, and it is returned, not
            // thrown.
            return new System.Runtime.InteropServices.COMException(t.Message, t);
        }

        /// <summary>
        /// Support for various com plus core interfaces.
        /// </summary>
        /// <param name="sourceInstance"></param>
        /// <param name="iid"></param>
        /// <returns></returns>
        public static bool SupportsInterface(object sourceInstance, Guid iid)
        {
            bool support;
            try
            {
                // Takes the object's IUnknown and releases the added reference after the
                // pointer-based check. Null yields Zero and false without any query.
                IntPtr sourceObjectPtr = GetIUnknownForObject(sourceInstance);
                if (sourceObjectPtr != IntPtr.Zero)
                {
                    support = SupportsInterface(sourceObjectPtr, iid);
                    Marshal.Release(sourceObjectPtr);
                }
                else
                    support = false;
            }
            catch (Exception exp)
            {
                if (LogEvent.UNKNOWN.isOn)
                    Log.LogWarning(LogEvent.UNKNOWN,
                        "Could not retrieve the interface information, supports interface check failed.", exp);
                support = false;
            }
            return support;
        }

        /// <summary>
        /// Support for various com plus core interfaces.
        /// </summary>
        /// <param name="comPointer"></param>
        /// <param name="iid"></param>
        /// <returns></returns>
        public static bool SupportsInterface(IntPtr comPointer, Guid iid)
        {
            bool support;
            // declarations.
            try
            {
                // Only a SUCCESS return from QueryInterface counts as support. The reference it
                // adds to the found interface is released at once, so the check leaves reference
                // counts unchanged.
                if (comPointer != IntPtr.Zero)
                {
                    IntPtr sourceObjectPtr;
                    if (Marshal.QueryInterface(comPointer, ref iid,
                           out sourceObjectPtr) == SUCCESS)
                    // Found the requested interface, so return true;
                    {
                        support = true;
                        Marshal.Release(sourceObjectPtr);
                    }
                    else
                        support = false; // Interface not found
                }
                else
                    support = false;
            }
            catch (Exception exp)
            {
                // Any exception is reported as no support and logged when UNKNOWN logging is on.
                support = false;
                if (LogEvent.UNKNOWN.isOn)
                    Log.LogWarning(LogEvent.UNKNOWN,
                        "Could not retrieve the interface information, supports interface check failed.", exp);
            }
            return support;
        }

    }
}
