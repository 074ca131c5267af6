/*
 * Maps raw COM interface pointers to managed wrapper objects, and reuses the wrapper already built
 * for the same COM identity. Each public lookup turns pointers into runtime objects. When a
 * runtime object is itself an IComWrapper, its inner managed object comes back directly. Otherwise
 * the code takes an identity IUnknown pointer and calls InternalGetWrapperFor, which checks a
 * static identity-keyed table of weak references first and only then derives a component type
 * string and builds a wrapper through a lazily loaded IWrapperGenerator. CacheWrapperObject fills
 * that table, while ReleaseWrapperObject and the registered Cleanup pass empty it and unadvise
 * notify listeners whose wrappers were collected.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl;
using Zentevik.EvvaVex.Public.Interfaces.Services.FSF;
using Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller;
using Zentevik.EvvaVex.Public.Interfaces.Job;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.Services;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
  /// <summary>
  /// Static-only factory and cache; its one instance exists only so the GarbageCollector utility
  /// can call Cleanup, which works entirely on the static tables.
  /// </summary>
  public sealed class PureDotnetWrapperFactory : ICleanup
  {
    /// <summary>
    /// Component type names passed in by callers and returned by the runtime derivation methods;
    /// CreateWrapper hands the chosen name to the wrapper generator to pick a wrapper class.
    /// </summary>
    public const string ENUMERATOR_TYPE                    = "CPMSEnumerator";
    public const string ORDEREDCOLLECTION_TYPE             = "CPMSOrderedCollection";
    public const string BULKDATA_TYPE                      = "CPMSBulkData";
    public const string BULKDATACLUSTER_TYPE               = "CPMSBulkDataCluster";
    public const string BYTEARRAY_TYPE                     = "CPMSByteArray";
    public const string DATAATTRIBUTE_TYPE                 = "CPMSDataAttribute";
    public const string DATAATTRIBUTEDEFINITION_TYPE       = "CPMSDataAttributeDefinition";
    public const string DATADICTIONARY_TYPE                = "CPMSDataDictionary";
    public const string DATADICTIONARYFACTORY_TYPE         = "CPMSDataDictionaryFactory";
    public const string DATAOBJECT_TYPE                    = "CPMSDataObject";
    public const string DATAOBJECTARRAY_TYPE               = "CPMSDataObjectArray";
    public const string DATAOBJECTFACTORY_TYPE             = "CPMSDataObjectFactory";
    public const string DATAOBJECTTYPEDEFINITION_TYPE      = "CPMSDataObjectTypeDefinition";
    public const string DATAREPOSITORY_TYPE                = "CPMSDataRepository";
    public const string DATAREPOSITORYFACTORY_TYPE         = "CPMSDataRepositoryFactory";
    public const string LOGREPOSITORY_TYPE                 = "CPMSLoggingRepository";
    public const string DATAREPOSITORYCONNECTION_TYPE      = "CPMSDataRepositoryConnection";
    public const string DATAROID_TYPE                      = "CPMSDataROID";
    public const string DATAROIDARRAY_TYPE                 = "CPMSDataROIDArray";
    public const string DATAQUERY_TYPE                     = "CPMSDataQuery";
    public const string DATAQUERYEXPRESSION_TYPE           = "CPMSDataQueryExpression";
    public const string DATAQUERYEXPRESSIONFACTORY_TYPE    = "CPMSDataQueryExpressionFactory";
    public const string DATASINK_TYPE                      = "CPMSDataSink";
    public const string DATASINKCONNECTION_TYPE            = "CPMSDataSinkConnection";
    public const string DATASORTATTRIBUTE_TYPE             = "CPMSDataSortAttribute";
    public const string DATASOURCE_TYPE                    = "CPMSDataSource";
    public const string DATASOURCECONNECTION_TYPE          = "CPMSDataSourceConnection";
    public const string DOUBLE_TYPE                        = "CPMSDouble";
    public const string DOUBLEARRAY_TYPE                   = "CPMSDoubleArray";
    public const string FLOAT_TYPE                         = "CPMSFloat";
    public const string FLOATARRAY_TYPE                    = "CPMSFloatArray";
    public const string HIERARCHICALDATAOBJECT_TYPE        = "CPMSHierarchicalDataObject";
    public const string HYPER_TYPE                         = "CPMSHyper";
    public const string HYPERARRAY_TYPE                    = "CPMSHyperArray";
    public const string LONG_TYPE                          = "CPMSLong";
    public const string LONGARRAY_TYPE                     = "CPMSLongArray";
    public const string PERSISTENTDATAOBJECT_TYPE          = "CPMSPersistentDataObject";
    public const string SHORT_TYPE                         = "CPMSShort";
    public const string SHORTARRAY_TYPE                    = "CPMSShortArray";
    public const string STRING_TYPE                        = "CPMSString";
    public const string STRINGARRAY_TYPE                   = "CPMSStringArray";
    public const string UNSIGNEDLONG_TYPE                  = "CPMSUnsignedLong";
    public const string UNSIGNEDLONGARRAY_TYPE             = "CPMSUnsignedLongArray";
    public const string UNSIGNEDSHORT_TYPE                 = "CPMSUnsignedShort";
    public const string UNSIGNEDSHORTARRAY_TYPE            = "CPMSUnsignedShortArray";
    public const string DATAOBJECTCONVERTER_TYPE           = "CPMSDataObjectConvertor";
    public const string IMAGEPROCESSOR_TYPE                = "CPMSImageProcessor";
    public const string JOB_TYPE                           = "CPMSJob";
    public const string JOBSCHEDULER_TYPE                  = "CPMSJobScheduler";
    public const string JOBQUEUE_TYPE                      = "CPMSJobQueue";
    public const string PERFORMER_TYPE                     = "CPMSPerformer";
    public const string PERFORMERFACTORY_TYPE              = "CPMSPerformerFactory";
    public const string SERVICE_TYPE                       = "CPMSService";
    public const string CONFIGURATIONFUNCTION_TYPE         = "CPMSConfigurationFunction";
    public const string PARAMETERFUNCTION_TYPE             = "CPMSParameterFunction";
    public const string FSPCONTROLLER_TYPE                 = "CPMSFSPController";
    public const string SURVERYEX_TYPE                     = "CPMSSurveyEx";
    public const string AUDITTRAIL_TYPE                    = "CPMSAuditTrail";
    public const string PROCESSBROKER_TYPE                 = "CPMSProcessBroker";
    public const string SEQUENTIALSTREAM_TYPE              = "CPMSSequentialStream";
    public const string DATAREPOSITORYNOTIFYOBJECT_TYPE    = "CPMSDataRepositoryNotifyObject";

    /// <summary>
    /// Sentinel type name: when a caller passes it, FindActualComponentType probes the object's
    /// interfaces through RuntimeDeriveComponentType instead of trusting the name.
    /// </summary>
    public const string UNKNOWN_TYPE                       = "unknown";
    /// <summary>
    /// Read once when the class loads, default false; when true, the array overload of
    /// GetPureDotnetWrappersFor resolves a separate creation delegate for every element instead of
    /// reusing the first one.
    /// </summary>
    private static bool qiForEachObject = Wall.RootGetBoolean("QIForEachObject", false);

    // cache for wrappers
    // key is COM object's identity
    // value is a WeakReference wrapping COM object's Dotnet Wrapper
    private static Hashtable  externComToWrapperCache = new Hashtable();
    /// <summary>
    /// Number of wrapper cache entries removed since the last Cleanup, whether removed there or by
    /// ReleaseWrapperObject; only read and written under the externComToWrapperCache lock, and
    /// Cleanup reports it and resets it to zero.
    /// </summary>
    private static Int32 removedWrappersCount = 0;

    // Cache for COM Objects that need to be unadvised including their IDotnetWrapper
    // key is ref to COM Object that implements our NotifyListener COM interfaces
    // value is ref to COM Object's IDotnetWrapper
    private static Hashtable notifyListenersCache = new Hashtable();

    // COM wrapper generator
    private static IWrapperGenerator wrapperGen;

    /// <summary>
    /// Registers the single cleanup instance with the GarbageCollector utility when the class is
    /// first touched, so stale cache entries are purged on its cleanup cycles without any caller
    /// having to set that up.
    /// </summary>
    static PureDotnetWrapperFactory()
    {
      ICleanup cache = new PureDotnetWrapperFactory();
      GarbageCollector.AddCleanupClass(cache);
    }

    /// <summary>
    /// Private so the static constructor's instance is the only one.
    /// </summary>
    private PureDotnetWrapperFactory()
    { }

    /// <summary>
    /// Fills wrappers[0..nrOfElements) for the given pointers. Slots whose pointer is zero are left
    /// as the caller passed them, and slots the caller already filled are not overwritten. Elements
    /// that need a new wrapper share one creation delegate and one component type through ref
    /// parameters, so the type is resolved once and reused for the whole batch unless
    /// qiForEachObject is set.
    /// </summary>
    public static void GetPureDotnetWrappersFor(IntPtr[] COMObjectPtrs, Int32 nrOfElements, String componentType, object[] wrappers)
    {
      // Scratch arrays come from shared pools and go back in the finally block; every loop is
      // bounded by nrOfElements rather than by the array length.
      object[] COMObjects = ObjectArrayCacheLargeEnough.Cache.Alloc(nrOfElements);
      IntPtr[] COMObjectIdentityPtrs = IntPtrArrayCacheLargeEnough.Cache.Alloc(nrOfElements);

      // Cleared before the try so that each slot never given an identity pointer holds IntPtr.Zero
      // when the finally block releases the first nrOfElements entries.
      ComUtils.ZeroIntPtrArray(COMObjectIdentityPtrs);

      // Becomes true only when at least one element is a real COM object, so a batch made up only
      // of managed-side wrappers and null pointers skips the identity lookup entirely.
      Boolean needToWrap = false;
      try
      {
        for (Int32 i = 0; i < nrOfElements; i++)
        {
          if (COMObjectPtrs[i] != IntPtr.Zero)
          {
            // Turns the raw pointer into a runtime object; this may be a COM callable wrapper
            // around a managed object, which the next test detects.
            COMObjects[i] = ComUtils.GetObjectForIUnknown(COMObjectPtrs[i]);

            IComWrapper aCOMWrapper = COMObjects[i] as IComWrapper;

            if (aCOMWrapper != null)
            {
              // wrapper object
              wrappers[i] = aCOMWrapper.PureDotnetObject;
              // Nulling the slot marks it as handled, so the identity lookup and the second loop
              // both pass over it.
              COMObjects[i] = null;
            }
            else
            {
              // Any single unwrapped COM object is enough to run the second pass for the whole
              // batch.
              needToWrap = true;
            }
          }
          else
          {
            // Cleared explicitly because the pooled array may still hold an object from an earlier
            // use.
            COMObjects[i] = null;
          }
        }

        // The second pass runs only after identity pointers have been fetched for all collected
        // objects in one call.
        if (needToWrap)
        {
          // if QiForEachObject we must create for every wrapper a new CreationFunction instance
          // otherwise if null is specified each wrapper will derive the CreationFunction themselves
          CreateObjectInstance createFunctionInstance = null;

          // Gets the identity IUnknown for each non-null slot; the cache is keyed on this pointer,
          // so two different interface pointers on one COM object map to the same wrapper.
          ComUtils.GetIUnknownForObjectsForIdentity(COMObjects, nrOfElements, COMObjectIdentityPtrs);

          // The loop visits every index but acts only where the first pass left a COM object and
          // no wrapper is present yet.
          for (Int32 i = 0; i < nrOfElements; i++)
          {
            Object comObject = COMObjects[i];
            Object wrapper = wrappers[i];

            IntPtr COMObjectIdentityPtr = COMObjectIdentityPtrs[i];
            if ((comObject != null) && (wrapper == null))
            {
              // Resetting to null makes InternalGetWrapperFor resolve the type and delegate again
              // for this element. Because componentType is also passed by ref, it already holds
              // the type chosen for an earlier element, so an "unknown" input is not re-derived
              // from scratch once replaced.
              if (qiForEachObject)
              {
                createFunctionInstance = null;
              }
              // On return, componentType and createFunctionInstance hold the resolved type and
              // delegate, and later elements reuse them without re-deriving.
              wrappers[i] = InternalGetWrapperFor(COMObjectIdentityPtr, COMObjectPtrs[i], comObject, ref componentType, ref createFunctionInstance);
            }
          }
        }
      }
      finally
      {
        // Releases the identity references taken above even when wrapping throws; slots that were
        // never filled still hold zero from the earlier clearing.
        ComUtils.ReleaseForIdentity(COMObjectIdentityPtrs, nrOfElements);

        ObjectArrayCacheLargeEnough.Cache.Free(ref COMObjects);
        IntPtrArrayCacheLargeEnough.Cache.Free(ref COMObjectIdentityPtrs);
      }
    }

    /// <summary>
    /// Fixed three-object form of the batch lookup. Each object keeps its own componentType, and
    /// each call to InternalGetWrapperFor resolves a fresh creation delegate, so the three may be
    /// of different kinds. A zero pointer yields a null wrapper.
    /// </summary>
    public static void GetPureDotnetWrappersFor(
      IntPtr COMObjectPtr0, String componentType0,    out object wrapper0,
      IntPtr COMObjectPtr1, String componentType1,    out object wrapper1,
      IntPtr COMObjectPtr2, String componentType2,    out object wrapper2)
    {
      // Pooled arrays of exactly three logical slots, returned in the finally block.
      object[] COMObjects = ObjectArrayCacheLargeEnough.Cache.Alloc(3);
      IntPtr[] COMObjectIdentityPtrs = IntPtrArrayCacheLargeEnough.Cache.Alloc(3);

      // Out parameters are nulled first so any slot that is skipped or fails comes back as null.
      wrapper0 = null;
      wrapper1 = null;
      wrapper2 = null;

      try
      {
        if (COMObjectPtr0 != IntPtr.Zero)
        {
          COMObjects[0] = ComUtils.GetObjectForIUnknown(COMObjectPtr0);

          IComWrapper aCOMWrapper = COMObjects[0] as IComWrapper;

          if (aCOMWrapper != null)
          {
            // wrapper object
            wrapper0 = aCOMWrapper.PureDotnetObject;
            COMObjects[0] = null;
          }
        }
        else
        {
          COMObjects[0] = null;
        }

        if (COMObjectPtr1 != IntPtr.Zero)
        {
          COMObjects[1] = ComUtils.GetObjectForIUnknown(COMObjectPtr1);

          IComWrapper aCOMWrapper = COMObjects[1] as IComWrapper;

          if (aCOMWrapper != null)
          {
            // wrapper object
            wrapper1 = aCOMWrapper.PureDotnetObject;
            COMObjects[1] = null;
          }
        }
        else
        {
          COMObjects[1] = null;
        }

        if (COMObjectPtr2 != IntPtr.Zero)
        {
          COMObjects[2] = ComUtils.GetObjectForIUnknown(COMObjectPtr2);

          IComWrapper aCOMWrapper = COMObjects[2] as IComWrapper;

          if (aCOMWrapper != null)
          {
            // wrapper object
            wrapper2 = aCOMWrapper.PureDotnetObject;
            COMObjects[2] = null;
          }
        }
        else
        {
          COMObjects[2] = null;
        }

        // One identity call covers all three slots; slots nulled above because they were zero or
        // already wrapped are passed over.
        ComUtils.GetIUnknownForObjectsForIdentity(COMObjects, 3, COMObjectIdentityPtrs);

        // Only slots still holding a COM object and without a wrapper from the IComWrapper
        // shortcut reach the cache lookup and creation path.
        if ((COMObjects[0] != null) && (wrapper0 == null))
        {
          wrapper0 = InternalGetWrapperFor(COMObjectIdentityPtrs[0], COMObjectPtr0, COMObjects[0], componentType0);
        }

        if ((COMObjects[1] != null) && (wrapper1 == null))
        {
          wrapper1 = InternalGetWrapperFor(COMObjectIdentityPtrs[1], COMObjectPtr1, COMObjects[1], componentType1);
        }

        if ((COMObjects[2] != null) && (wrapper2 == null))
        {
          wrapper2 = InternalGetWrapperFor(COMObjectIdentityPtrs[2], COMObjectPtr2, COMObjects[2], componentType2);
        }
      }
      finally
      {
        ComUtils.ReleaseForIdentity(COMObjectIdentityPtrs, 3);

        ObjectArrayCacheLargeEnough.Cache.Free(ref COMObjects);
        IntPtrArrayCacheLargeEnough.Cache.Free(ref COMObjectIdentityPtrs);
      }
    }

    /// <summary>
    /// Two-object variant of the fixed-arity lookup, with the same per-slot handling as the
    /// three-object form.
    /// </summary>
    public static void GetPureDotnetWrappersFor(
      IntPtr COMObjectPtr0, String componentType0,    out object wrapper0,
      IntPtr COMObjectPtr1, String componentType1,    out object wrapper1)
    {
      // Pooled arrays sized for two slots; they go back to their pools in finally.
      object[] COMObjects = ObjectArrayCacheLargeEnough.Cache.Alloc(2);
      IntPtr[] COMObjectIdentityPtrs = IntPtrArrayCacheLargeEnough.Cache.Alloc(2);

      wrapper0 = null;
      wrapper1 = null;

      try
      {
        if (COMObjectPtr0 != IntPtr.Zero)
        {
          COMObjects[0] = ComUtils.GetObjectForIUnknown(COMObjectPtr0);

          IComWrapper aCOMWrapper = COMObjects[0] as IComWrapper;

          if (aCOMWrapper != null)
          {
            // wrapper object
            wrapper0 = aCOMWrapper.PureDotnetObject;
            COMObjects[0] = null;
          }
        }
        else
        {
          COMObjects[0] = null;
        }

        if (COMObjectPtr1 != IntPtr.Zero)
        {
          COMObjects[1] = ComUtils.GetObjectForIUnknown(COMObjectPtr1);

          IComWrapper aCOMWrapper = COMObjects[1] as IComWrapper;

          if (aCOMWrapper != null)
          {
            // wrapper object
            wrapper1 = aCOMWrapper.PureDotnetObject;
            COMObjects[1] = null;
          }
        }
        else
        {
          COMObjects[1] = null;
        }

        // Both identity pointers are fetched in one call before either wrapper is looked up or
        // built.
        ComUtils.GetIUnknownForObjectsForIdentity(COMObjects, 2, COMObjectIdentityPtrs);

        if ((COMObjects[0] != null) && (wrapper0 == null))
        {
          wrapper0 = InternalGetWrapperFor(COMObjectIdentityPtrs[0], COMObjectPtr0, COMObjects[0], componentType0);
        }

        if ((COMObjects[1] != null) && (wrapper1 == null))
        {
          wrapper1 = InternalGetWrapperFor(COMObjectIdentityPtrs[1], COMObjectPtr1, COMObjects[1], componentType1);
        }
      }
      finally
      {
        ComUtils.ReleaseForIdentity(COMObjectIdentityPtrs, 2);

        ObjectArrayCacheLargeEnough.Cache.Free(ref COMObjects);
        IntPtrArrayCacheLargeEnough.Cache.Free(ref COMObjectIdentityPtrs);
      }
    }

    /// <summary>
    /// Single-pointer lookup. A zero pointer returns null. An IComWrapper returns its inner managed
    /// object without touching the cache. Failures inside wrapper lookup or creation are logged and
    /// give null, while a failure converting the pointer itself propagates to the caller.
    /// </summary>
    public static object GetPureDotnetWrapperFor(IntPtr aCOMObjectPtr, String componentType)
    {
      object wrapper = null;
      object comObject = null;
      IntPtr COMObjectIdentityPtr = IntPtr.Zero;

      // Nothing is converted or released for a zero pointer; the method falls through to return
      // null.
      if (aCOMObjectPtr != IntPtr.Zero)
      {
        try
        {
          comObject = ComUtils.GetObjectForIUnknown(aCOMObjectPtr);

          IComWrapper aCOMWrapper = comObject as IComWrapper;

          if (aCOMWrapper != null)
          {
            // The early return still runs the finally block, which then releases a zero identity
            // pointer, because none has been taken yet.
            return aCOMWrapper.PureDotnetObject;
          }

          // The identity pointer is held until the finally block; it serves only as the cache key
          // during the lookup.
          COMObjectIdentityPtr = ComUtils.GetIUnknownForObjectForIdentity(comObject);

          try
          {
            // The non-ref overload derives the type and delegate afresh for this one object.
            wrapper = InternalGetWrapperFor(COMObjectIdentityPtr, aCOMObjectPtr, comObject, componentType);
          }
          catch (Exception e)
          {
            // Logged unconditionally to the tracer category, and wrapper stays null, which is what
            // the caller receives.
            Log.LogInfoAlways(LogEvent.COMCALLSTRACER, "Exception occured in InternalGetWrapperFor" + e.Message, e);
          }
        }
        finally
        {
          // Balances GetIUnknownForObjectForIdentity on every path, including the one where the
          // wrapper call threw.
          ComUtils.ReleaseForIdentity(COMObjectIdentityPtr);
        }
      }

      // Null for a zero pointer, for a failed creation, or when no wrapper class is registered for
      // the type.
      return wrapper;
    }

    // Must be called within sync region of given externComObject
    private static object FindAvailableWrapper(IntPtr mtaIntPtr, object comObject)
    {
      // Returns the live wrapper cached for this identity pointer, or null when there is no entry
      // or its weak target has been collected; a null result sends the caller on to create a new
      // wrapper.
      object wrapper = null;
      // Lock order throughout the class is the COM or listener object first, then the cache table.
      // CacheWrapperObject, ReleaseWrapperObject and Cleanup follow the same order, which keeps
      // them from deadlocking against this lookup.
      lock (comObject)
      {
        // find cached wrapper
        WeakReference wref;
        // The cache lock covers only the table read; the weak target is dereferenced afterwards,
        // while the object lock is still held.
        lock (externComToWrapperCache)
        {
          wref = (WeakReference)externComToWrapperCache[mtaIntPtr];
        }

        // A surviving entry whose target is null means the wrapper was collected but Cleanup has
        // not yet purged the entry.
        if (wref != null)
        {
          wrapper = wref.Target;
        }
      }

      return wrapper;
    }

    // Must be called within sync region of given externComObject
    private static void FindActualComponentType(IntPtr comObjectPtr, object comObject, ref String componentType)
    {
      // Replaces componentType with the type that will actually be wrapped. For example,
      // "CPMSDataObject" on an object that also supports the persistent interface becomes
      // "CPMSPersistentDataObject", and "unknown" becomes whatever RuntimeDeriveComponentType
      // finds, or null if it finds nothing.
      String actualCompType;
      lock (comObject)
      {
        actualCompType = null;
        // check if derived type is needed
        if (UNKNOWN_TYPE.Equals(componentType))
        {
          // derive type from interfaces)
          actualCompType = RuntimeDeriveComponentType(comObjectPtr);
        }
        else
        {
          // Only the two data object names are narrowed, to the most specific data object
          // interface present. Any other explicit name, including "CPMSPersistentDataObject",
          // passes through unchanged.
          if (DATAOBJECT_TYPE.Equals(componentType) ||
            HIERARCHICALDATAOBJECT_TYPE.Equals(componentType))
          {
            actualCompType = RuntimeDeriveComponentTypeForDO(comObjectPtr);
          }
          // The narrowing yields null when none of the three data object interfaces is present, so
          // the caller's name is kept. This fallback does not apply to "unknown", which can end up
          // null.
          if (actualCompType == null)
          {
            actualCompType = componentType;
          }
        }

        // The isOn check avoids building the log string when the category is disabled.
        if (LogEvent.PUREDOTNETWRAPPERFACTORY.isOn)
        {
          Log.LogInfo(LogEvent.PUREDOTNETWRAPPERFACTORY, "getPureDotnetWrapperFor: componentType is " + componentType +
            ", actualCompType is " + (actualCompType != null ? actualCompType : "<null>"));
        }

        // set return value
        componentType = actualCompType;
      }
    }

    // Must be called within sync region of given externComObject
    private static object CreateWrapper(object comObject, String actualCompType, ref CreateObjectInstance wrapperType)
    {
      // Produces a wrapper instance for the object. When wrapperType is null on entry, the
      // delegate is fetched from the generator and written back through the ref parameter, so
      // callers can reuse it for further objects of the same type.
      object aCOMWrapper = null;
      lock (comObject)
      {
        // A non-null delegate from an earlier element skips the generator call, and actualCompType
        // is then used only in log text.
        if (wrapperType == null)
        {
          // The generator is loaded by name through reflection on first use and then kept in the
          // static field for all later calls.
          if (wrapperGen == null)
          {
            Type wrapperGenType = AssemblyUtil.GetType("Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil.WrapperFactory");
            wrapperGen = (IWrapperGenerator)Activator.CreateInstance(wrapperGenType);
          }

          // NB! ref !!
          // The type that we want to return is passed in the actual component type
          wrapperType = wrapperGen.GetWrapperFor(comObject, actualCompType);
        }

        // Null here means the generator has no wrapper class for this type name, which includes a
        // null name from a failed derivation; the caller then receives null.
        if (wrapperType == null)
        {
          Log.LogWarning(LogEvent.PUREDOTNETWRAPPERFACTORY,
            "No wrapper classname registered for: " + actualCompType);
          return null;
        }

        try
        {
          // Invokes the creation delegate; any exception from it or from the attach step below is
          // caught, logged as a warning, and not rethrown.
          aCOMWrapper = wrapperType();

          // Only IDotnetWrapper instances get the COM object attached; any other object the
          // delegate returns is handed back as is.
          IDotnetWrapper dotnetWrapper = aCOMWrapper as IDotnetWrapper;
          if (dotnetWrapper != null)
          {
            // A non-null return is a different wrapper instance that replaces the one just built,
            // which lets an existing wrapper for the same COM object win over the new one.
            object newCOMWrapper = dotnetWrapper.SetExternalCOMObject(comObject);
            if (newCOMWrapper != null)
            {
              // NB! We are using the newly created wrapper OF COURSE
              // NB! We may have to analyse the thread content after the object has been completed
              // to see whether we can leave the newly created wrapper object which could potentially
              // be a more correct instance
              aCOMWrapper = newCOMWrapper;
            }
          }

          // Logs the delegate itself, since the type name may have come from an earlier element.
          if (LogEvent.PUREDOTNETWRAPPERFACTORY.isOn)
          {
            Log.LogInfo(LogEvent.PUREDOTNETWRAPPERFACTORY, "Created DotnetWrapper " + wrapperType);
          }
        }
        catch (Exception e)
        {
          // Should not be the standard flow, may indicate error in createFunction, WrapperGenerator actually
          // so logged as warning since still unexpected (error situation)

          Log.LogWarning(
            LogEvent.PUREDOTNETWRAPPERFACTORY,
            "PureDotnet instance creation failed for " + wrapperType, e);
        }
      }

      // Null when the delegate threw; if attaching threw instead, this is the instance the
      // delegate built.
      return aCOMWrapper;
    }

    // Must be called within sync region of given externComObject
    private static object InternalGetWrapperFor(IntPtr mtaIntPtr, IntPtr comObjectPtr, object comObject, ref String componentType,
      ref CreateObjectInstance wrapperType)
    {
      // Batch-path lookup: returns a cached live wrapper if there is one, otherwise builds one.
      // Both ref parameters carry resolved values back for reuse by the next element.
      object aCOMWrapper = null;
      lock (comObject)
      {
        // The cache is checked before any interface probing, so objects that already have a
        // wrapper cost no SupportsInterface calls.
        aCOMWrapper = FindAvailableWrapper(mtaIntPtr, comObject);

        if (aCOMWrapper == null)
        {
          // With a delegate already in hand the type is not re-derived, so componentType keeps the
          // value resolved for an earlier element.
          if (wrapperType == null)
          {
            FindActualComponentType(comObjectPtr, comObject, ref componentType);
          }

          // This lock is re-entered by CreateWrapper on the same thread, which is allowed because
          // Monitor locks are re-entrant.
          aCOMWrapper = CreateWrapper(comObject, componentType, ref wrapperType);
        }
      }

      return aCOMWrapper;
    }

    // Must be called within sync region of given externComObject
    private static object InternalGetWrapperFor(IntPtr mtaIntPtr, IntPtr comObjectPtr, object comObject, String componentType)
    {
      // Single-object lookup: same cache check as the ref overload, but it always derives the type
      // and always starts with a null delegate, so nothing carries over between calls.
      object aCOMWrapper = null;
      lock (comObject)
      {
        aCOMWrapper = FindAvailableWrapper(mtaIntPtr, comObject);
        if (aCOMWrapper == null)
        {
          // componentType here is a local copy, so the derived name stays inside this method.
          FindActualComponentType(comObjectPtr, comObject, ref componentType);
          // Null forces CreateWrapper to ask the generator for the delegate.
          CreateObjectInstance wrapperType = null;
          aCOMWrapper = CreateWrapper(comObject, componentType, ref wrapperType);
        }
      }

      return aCOMWrapper;
    }

    /// <summary>
    /// This function should only be used when the component type is for some reason not known, f.e.
    /// when ServiceControl cannot know the type of the object from the application creation request message
    /// </summary>
    public static String RuntimeDeriveComponentType(object aCOMObject)
    {
      // we shouldn't use the wrappers of wrapper objects
      IntPtr  pUnk = ComUtils.GetIUnknownForObject(aCOMObject);
      // Probes the interfaces through the IUnknown just obtained, then releases that reference; a
      // null result means no known interface matched.
      String  comObjectType = RuntimeDeriveComponentType(pUnk);
      ComUtils.Release(pUnk);
      return comObjectType;
    }

    /// <summary>
    /// Used to distinguish a specific derivative of the persistent data object
    /// </summary>
    /// <param name="aCOMObject"></param>
    /// <returns></returns>
    private static String RuntimeDeriveComponentTypeForDO(IntPtr aCOMObject)
    {
      // Checks run from the most specific data object interface to the most general, so an object
      // supporting all three is reported as persistent.
      if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSPersistentDataObjectGuid))
      {
        return PERSISTENTDATAOBJECT_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSHierarchicalDataObjectGuid))
      {
        return HIERARCHICALDATAOBJECT_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataObjectGuid))
      {
        return DATAOBJECT_TYPE;
      }

      // Null tells FindActualComponentType to keep the name it was given.
      return null;
    }

    /// <summary>
    /// This function should only be used when the component type is for some reason not known, f.e.
    /// when ServiceControl cannot know the type of the object from the application creation request message
    /// </summary>
    private static String RuntimeDeriveComponentType(IntPtr aCOMObject)
    {
      // order of calls to SupportsInterface is essential
      // since we don't have exact parameter types any more we can't do a single level check anymore
      // e.g the supportsInterface("dataObjectIf") will succeed for ordered collection etc
      // that's why the order is important
      // the persistent data object is a special case: it can be 'migrated' !!!!! to hierarchical data object or data object
      // BEFORE calling this function so there is a special test for the derived data objects

      if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataAttributeDefinitionGuid))
      {
        return DATAATTRIBUTEDEFINITION_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSOrderedCollectionGuid))
      {
        return ORDEREDCOLLECTION_TYPE;
      }
      // the persistent data object is a special case: it can be 'migrated' to hierarchical data object or data object
      // vice versa so special common function first
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSPersistentDataObjectGuid))
      {
        return PERSISTENTDATAOBJECT_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSHierarchicalDataObjectGuid))
      {
        return HIERARCHICALDATAOBJECT_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataObjectGuid))
      {
        return DATAOBJECT_TYPE;
      }

      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataAttributeValueGuid))
      {
        // Nested branch for attribute value objects. If none of the inner interfaces match, the
        // whole chain ends and the method returns null, because the later else-if tests are never
        // reached once this outer test has succeeded.
        if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSShortGuid))
        {
          return SHORT_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSUnsignedShortGuid))
        {
          return UNSIGNEDSHORT_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSLongGuid))
        {
          return LONG_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSUnsignedLongGuid))
        {
          return UNSIGNEDLONG_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSHyperGuid))
        {
          return HYPER_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSFloatGuid))
        {
          return FLOAT_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDoubleGuid))
        {
          return DOUBLE_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSStringGuid))
        {
          return STRING_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataROIDGuid))
        {
          return DATAROID_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSByteArrayGuid))
        {
          return BYTEARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSShortArrayGuid))
        {
          return SHORTARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSUnsignedShortArrayGuid))
        {
          return UNSIGNEDSHORTARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSLongArrayGuid))
        {
          return LONGARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSUnsignedLongArrayGuid))
        {
          return UNSIGNEDLONGARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSHyperArrayGuid))
        {
          return HYPERARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSFloatArrayGuid))
        {
          return FLOATARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDoubleArrayGuid))
        {
          return DOUBLEARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSStringArrayGuid))
        {
          return STRINGARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataROIDArrayGuid))
        {
          return DATAROIDARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataObjectArrayGuid))
        {
          return DATAOBJECTARRAY_TYPE;
        }
        else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSBulkDataGuid))
        {
          return BULKDATA_TYPE;
        }
      }

      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataRepositoryGuid))
      {
        // Repository, query, dictionary and attribute checks follow; a new interface check must
        // sit above any broader interface that its objects also support, because the first match
        // wins.
        return DATAREPOSITORY_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataRepositoryFactoryGuid))
      {
        return DATAREPOSITORYFACTORY_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataRepositoryConnectionGuid))
      {
        return DATAREPOSITORYCONNECTION_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataQueryGuid))
      {
        return DATAQUERY_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataQueryExpressionFactoryGuid))
      {
        return DATAQUERYEXPRESSIONFACTORY_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataQueryExpressionGuid))
      {
        return DATAQUERYEXPRESSION_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataSortAttributeGuid))
      {
        return DATASORTATTRIBUTE_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataDictionaryGuid))
      {
        return DATADICTIONARY_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataDictionaryFactoryGuid))
      {
        return DATADICTIONARYFACTORY_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataObjectTypeDefinitionGuid))
      {
        return DATAOBJECTTYPEDEFINITION_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataAttributeGuid))
      {
        return DATAATTRIBUTE_TYPE;
      }

      // NB! broker and scheduling stuff is not changes for PureDotnet mainstreaming
      // NB! => actual type derivation irrelevant for now
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSJobGuid))
      {
        return JOB_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSJobSchedulerGuid))
      {
        return JOBSCHEDULER_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSJobQueueGuid))
      {
        return JOBQUEUE_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSPerformerGuid))
      {
        return PERFORMER_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSPerformerFactoryGuid))
      {
        return PERFORMERFACTORY_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSServiceStatusGuid))
      {
        return SERVICE_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSEnumeratorGuid))
      {
        return ENUMERATOR_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSBulkDataClusterGuid))
      {
        return BULKDATACLUSTER_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataRepositoryObjectTypeNotifyGuid))
      {
        return DATAREPOSITORYNOTIFYOBJECT_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSSequentialStreamGuid))
      {
        return SEQUENTIALSTREAM_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSObjectBrokerGuid))
      {
        return PROCESSBROKER_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSLoggingGuid))
      {
        return LOGREPOSITORY_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSProcessMFImageGuid) ||
               ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSProcessSFImageGuid) ||
        ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSProcessMFImageGuid)
        )
      {
        return IMAGEPROCESSOR_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSDataObjectConversionGuid))
      {
        return DATAOBJECTCONVERTER_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSConfigurationFunctionGuid))
      {
        return CONFIGURATIONFUNCTION_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSFSPControllerGuid))
      {
        return FSPCONTROLLER_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSParameterFunctionGuid))
      {
        return PARAMETERFUNCTION_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSSurveyExGuid))
      {
        return SURVERYEX_TYPE;
      }
      else if (ComUtils.SupportsInterface(aCOMObject, ComUtils.IPMSAuditTrialGuid))
      {
        return AUDITTRAIL_TYPE;
      }

      // Null when no probed interface is supported; with an "unknown" input this leaves the type
      // null, and CreateWrapper then logs that no wrapper class is registered.
      return null;
    }

    /// <summary>
    /// Caches the given COM objectxs pure dotnet wrapper to be able to 'force' to the same wrapper object again.
    /// Should ONLY be called by dotnet wrapper constructors
    /// </summary>
    public static IDotnetWrapper CacheWrapperObject(object externComObject,
                                                    IDotnetWrapper pureDotnetWrapper,
                                                    ref IntPtr intPtrForIdentity)
    {
      // Pairs the COM object with a wrapper. Null arguments are ignored and return null. Otherwise
      // a live wrapper already cached for the same identity is returned, and the caller should use
      // it in place of its own. A null return means this wrapper is now the cached one, and
      // intPtrForIdentity then holds the identity pointer taken here.
      if (externComObject != null && pureDotnetWrapper != null)
      {
        // ensure by sync both cache entry and wrapper COM object that only one COM wrapper-wrapper pair
        // is created per external COM object
        lock (externComObject)
        {
          // Holding the object lock and then the cache lock makes the check and the insert one
          // step, so two threads wrapping the same COM object cannot both insert a wrapper.
          lock (externComToWrapperCache)
          {
            // use ComUtils to get IUnknown ptr to ensure unique logical identity
            IntPtr pUnk = ComUtils.GetIUnknownForObjectForIdentity(externComObject);

            // Keyed by the identity pointer value, matching the keys used by FindAvailableWrapper
            // and ReleaseWrapperObject.
            WeakReference weakRef = (WeakReference)externComToWrapperCache[pUnk];

            // Three cases follow: a live entry (return it), a collected entry (reuse the slot), or
            // no entry (add one).
            if (weakRef != null)
            {
              Object targetObject = weakRef.Target;
              if (targetObject != null)
              {
                // The identity reference taken above is not needed when the existing wrapper is
                // returned, so it is released here, and intPtrForIdentity stays unchanged.
                ComUtils.ReleaseForIdentity(pUnk);
                pUnk = IntPtr.Zero;

                if (LogEvent.PUREDOTNETWRAPPERFACTORY.isOn)
                {
                  Log.LogInfo(LogEvent.PUREDOTNETWRAPPERFACTORY, "Attempt to force new wrapper/RCW on existing wrapper/RCW pair. Releasenew RCW");
                }

                // return the 'new' wrapper object instead of the one being constructed
                return (IDotnetWrapper)targetObject;
              }
              else
              {
                // wrapper has been gc'ed, update the pair
                weakRef.Target = pureDotnetWrapper;
              }
            }
            else
            {
              // New entries hold the wrapper weakly, so the cache alone never keeps a wrapper
              // alive; Cleanup later drops entries whose target has been collected.
              externComToWrapperCache[pUnk] = new WeakReference(pureDotnetWrapper);
            }

            // Reached for both a new entry and a reused collected entry; the identity reference is
            // not released here.
            intPtrForIdentity = pUnk;
          }
        }
      }

      // Null signals that the passed wrapper, not some earlier one, is the registered wrapper.
      return null;
    }

    /// <summary>
    /// Removes the cache entry for this COM object's identity under the object lock, then releases
    /// the identity reference taken for the lookup; a null object does nothing.
    /// </summary>
    public static void ReleaseWrapperObject(Object externComObject)
    {
      if (externComObject != null)
      {
        // ensure by sync both cache entry and wrapper COM object that only one COM wrapper is created per external COM object
        lock (externComObject)
        {
          // use ComUtils to get IUnknown ptr to ensure unique logical identity
          IntPtr pUnk = ComUtils.GetIUnknownForObjectForIdentity(externComObject);

          // The removal happens before the release, while the identity pointer is still held for
          // use as the key.
          ReleaseWrapperObject(pUnk);

          ComUtils.ReleaseForIdentity(pUnk);
        }
      }
    }

    /// <summary>
    /// Removes the entry keyed by this identity pointer and counts the removal toward Cleanup's
    /// return value. The count goes up even if no entry existed, since Hashtable.Remove ignores a
    /// missing key.
    /// </summary>
    private static void ReleaseWrapperObject(IntPtr pUnk)
    {
      if (pUnk != IntPtr.Zero)
      {
        lock (externComToWrapperCache)
        {
          externComToWrapperCache.Remove(pUnk);
          removedWrappersCount++;
        }
        // Called outside the cache lock, so the cleanup request does not run while the table is
        // locked.
        GarbageCollector.SuggestCleanup();
      }
    }

    /// <summary>
    /// Caches the given notifylisten and pure .net wrapper for given ConnectionPointSinkInvoker to be able to unadvise
    /// later on, underlying COM objects are pointers to java COM object for subscribe caller
    /// </summary>
    public static void CacheNotifyListener(ConnectionPointSinkSubscriber notifyListener, IDotnetWrapper pureDotnetWrapper)
    {
      // Records the listener with a weak reference to its wrapper; once that wrapper is collected,
      // Cleanup unadvises and drops the listener. Hashtable.Add throws ArgumentException if this
      // listener is already registered.
      if (notifyListener != null && pureDotnetWrapper != null)
      {
        lock (notifyListener)
        {
          lock (notifyListenersCache)
          {
            notifyListenersCache.Add(notifyListener, new WeakReference(pureDotnetWrapper));
          }
        }
      }
    }

    /// <summary>
    /// Unadvises the listener and drops its entry while holding both the listener and the table
    /// locks, so Cleanup cannot unadvise the same listener at the same time; a null listener does
    /// nothing.
    /// </summary>
    public static void UnadviseNotifyListener(ConnectionPointSinkSubscriber notifyListener)
    {
      if (notifyListener != null)
      {
        lock (notifyListener)
        {
          lock (notifyListenersCache)
          {
            // Unadvise runs before Remove, so if it throws the entry stays in the table and
            // Cleanup may try again later.
            notifyListener.Unadvise();
            notifyListenersCache.Remove(notifyListener);
          }
        }
        // Called once both locks are released, matching ReleaseWrapperObject.
        GarbageCollector.SuggestCleanup();
      }
    }

    #region ICleanup Members
    /// <summary>
    /// Two passes: first it unadvises listeners whose wrappers were collected, then it drops
    /// wrapper cache entries whose targets were collected. Each pass collects candidates from a
    /// snapshot and then re-checks each one under its object and table locks. The return value is a
    /// hint scaled from the removal count.
    /// </summary>
    public int Cleanup(CleanupMode mode)
    {
      // NONE means no work and a zero hint.
      if (mode == CleanupMode.NONE)
        return 0;

      Int32 removeCount = 0;
      Int32 WrapperCount = 0;
      Boolean outOfMemorySuggestGCCollect = false;
      DictionaryEntry de;
      object obj = null,
        comObject = null,
        cacheEntry = null;

      OrderedCollection keys = new OrderedCollection();
      IDictionaryEnumerator enumerator = null;

      try
      {
        // ### cleanup notify listeners first, else outstanding callbacks to wrapped DSesptxxx while Unadvising DSes will fail
        lock (notifyListenersCache)
        {
          // The listener table is copied under its lock and enumerated outside it, so other
          // threads can add or remove listeners during the scan.
          enumerator = new Hashtable(notifyListenersCache).GetEnumerator();
        }
        while (enumerator.MoveNext())
        {
          // Counts every listener scanned; it is used only in the log line below.
          WrapperCount++;

          obj = null;
          de = enumerator.Entry;

          cacheEntry = de.Value;

          if (cacheEntry != null)
          {
            obj = ((WeakReference)cacheEntry).Target;
          }

          // Candidates are listeners whose wrapper weak target is gone or whose entry has no weak
          // reference at all.
          if (obj == null)
          {
            keys.Add(de.Key);
          }
        }
      }
      catch (System.OutOfMemoryException e)
      {
        // WARNING
        // OutOfMemory exception in DotNet cannot be caught successfully !!!! .NET Runtime instead shuts down
        // so NEVER NEVER count on getting an OutofMemory exception !!!!!
        outOfMemorySuggestGCCollect = true;
        Log.LogInfo(LogEvent.COMWRAPPERFACTORY,
          "out of memory exception occured, forcing garbage collection",
          e);
      }
      catch (Exception e)
      {
        if (LogEvent.COMWRAPPERFACTORY.isOn)
        {
          Log.LogInfo(LogEvent.COMWRAPPERFACTORY, e.Message, e);
        }
      }

      // Errors in the scan are logged, and whatever candidates were gathered before the error are
      // still processed.
      removeCount = keys.Count;

      // cleanup COM objects implementing the Connection Point Notify COM interface
      // these need to be Unadvised also
      if (removeCount > 0)
      {
        if (LogEvent.PUREDOTNETWRAPPERFACTORY.isOn)
        {
          Log.LogInfo(LogEvent.PUREDOTNETWRAPPERFACTORY, "Removing " + removeCount + "/" + WrapperCount + " notifyListeners");
        }
        // Each candidate is locked on its own before the table, the same order CacheNotifyListener
        // and UnadviseNotifyListener use.
        for (Int32 i = 0; i < removeCount; i++)
        {
          obj = null;
          comObject = keys[i];
          // SYNC On the notifyListener to ensure that no new cached objects are made while we are disposing
          lock (comObject)
          {
            lock (notifyListenersCache)
            {
              // Re-read under the locks, because the listener may have been unadvised or its entry
              // changed since the snapshot.
              cacheEntry = notifyListenersCache[comObject];
              if (cacheEntry != null)
              {
                obj = ((WeakReference)cacheEntry).Target;
              }

              // Only a still-dead entry is unadvised and removed.
              if (obj == null)
              {
                ((ConnectionPointSinkSubscriber)comObject).Unadvise();
                notifyListenersCache.Remove(comObject);

                // Should remove from WrapperObjectSupplier hashmap when
                // removing cached subscribers, derived types are not used as key for subscribers since
                // notifylisteners are used (key) without typing to try to Remove from WrapperObjectSupplier hashmap
              }
            }
          }
        }
      }
      // The candidate list and counters are reused for the wrapper cache pass.
      keys.Clear();
      removeCount = 0;
      WrapperCount = 0;

      // Per-type counts of live wrappers, filled only when detailed logging is on.
      Hashtable htResults = new Hashtable();
      try
      {
        ArrayList externComToWrapperCacheKeysList;
        lock (externComToWrapperCache)
        {
          // Snapshot of the keys under the lock; entries are then examined outside it, and each
          // removal re-checks under the locks.
          externComToWrapperCacheKeysList = new ArrayList(externComToWrapperCache.Keys);
        }

        for (int i = 0; i < externComToWrapperCacheKeysList.Count; i++)
        {
          WrapperCount++;

          comObject = externComToWrapperCacheKeysList[i];
          // Keys are the boxed identity pointers stored by CacheWrapperObject.
          cacheEntry = externComToWrapperCache[comObject];
          if (cacheEntry != null)
          {
            // A collected target makes the entry a removal candidate, and live wrappers are only
            // counted for the log.
            if (((WeakReference)cacheEntry).Target == null)
            {
              keys.Add(comObject);
            }
            else if (LogEvent.PUREDOTNETFACTORYDETAILS.isOn)
            {
              // Trace for debugging
              String objectType = ((WeakReference)cacheEntry).Target.GetType().ToString();
              // First sighting of a type starts its count at zero, and the next line makes it one.
              if (!htResults.ContainsKey(objectType))
              {
                htResults[objectType] = 0;
              }
              htResults[objectType] = ((int)htResults[objectType]) + 1;
            }
          }
        }
      }
      catch (System.OutOfMemoryException e)
      {
        // WARNING
        // OutOfMemory exception in DotNet cannot be caught successfully !!!! .NET Runtime instead shuts down
        // so NEVER NEVER count on getting an OutofMemory exception !!!!!
        outOfMemorySuggestGCCollect = true;
        Log.LogInfo(LogEvent.COMWRAPPERFACTORY,
          "out of memory exception occured, forcing garbage collection",
          e);
      }
      catch (Exception e)
      {
        if (LogEvent.COMWRAPPERFACTORY.isOn)
        {
          Log.LogInfo(LogEvent.COMWRAPPERFACTORY, e.Message, e);
        }
      }

      // Candidates gathered before any logged exception are still removed below.
      removeCount = keys.Count;
      if (removeCount > 0)
      {
        // Trace for debugging
        if (LogEvent.PUREDOTNETFACTORYDETAILS.isOn)
        {
          // Log line in the form "Removing removed/scanned innerToWrapperCache RetainedWrappers
          // Count: scanned minus removed".
          StringBuilder strBuilder = new StringBuilder();
          strBuilder.Append("Removing ");
          strBuilder.Append(removeCount);
          strBuilder.Append("/");
          strBuilder.Append(WrapperCount);
          strBuilder.Append(" innerToWrapperCache");
          strBuilder.Append(" RetainedWrappers Count: ");
          strBuilder.Append(WrapperCount - removeCount);
          Log.LogInfo(LogEvent.PUREDOTNETFACTORYDETAILS, strBuilder.ToString());
          StringBuilder sbHashResults = new StringBuilder(100);

          foreach (DictionaryEntry res in htResults)
          {
            String strTypeName = (String)res.Key;
            int iTypeCount = (int)res.Value;
            sbHashResults.Append(String.Format("Retained Type : {0}  Total number of instances : {1}", strTypeName, iTypeCount));
            sbHashResults.Append(Environment.NewLine);
          }
          Log.LogInfo(LogEvent.PUREDOTNETFACTORYDETAILS, sbHashResults.ToString());
        }
        // Each key is locked before the table, so no thread can build a new pair for that identity
        // between the re-check and the removal.
        for (Int32 i = 0; i < removeCount; i++)
        {
          obj = null;
          comObject = keys[i];
          //LOCK the comObject to prevent another thread to immediately makes a new pair
          lock (comObject)
          {
            lock (externComToWrapperCache)
            {
              // Re-read, because CacheWrapperObject may have put a live wrapper back into a
              // collected slot since the scan.
              cacheEntry = externComToWrapperCache[comObject];

              if (cacheEntry != null)
              {
                obj = ((WeakReference)cacheEntry).Target;

                // Removal happens only if the target is still null, and each one adds to the
                // shared counter.
                if (obj == null)
                {
                  externComToWrapperCache.Remove(comObject);
                  removedWrappersCount++;
                }
              }
            }
          }
        }
      }

      {
        // The counter is read and reset under the same lock that guards its increments, so no
        // removal is counted twice or lost.
        Int32 removedWrappersCountLoc = 0;
        lock (externComToWrapperCache)
        {
          removedWrappersCountLoc = removedWrappersCount;
          removedWrappersCount = 0;
        }
        // Integer division by WrapperToGcHintRatio: with a ratio of 50, 120 removals give 120 / 50
        // = 2. GcSuggestThreshold is added when an OutOfMemoryException was caught in either pass.
        return removedWrappersCountLoc / GarbageCollector.WrapperToGcHintRatio +
               (outOfMemorySuggestGCCollect ? GarbageCollector.GcSuggestThreshold : 0);
      }
    }

    #endregion
  }

}
