using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Text;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;


namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework
{
    /// <summary>
    /// Provides cache of wrapper objects for dotnet interfaces.  This allows interfaces
    /// passed through dotnet from one com component to another to not have to be recreated.
    /// </summary>
    public sealed class ComWrapperFactory : ICleanup
    {
        /// <summary>
        /// Constructing the single instance registers it with GarbageCollector, which is how
        /// Cleanup gets called.
        /// </summary>
        private static ComWrapperFactory singleton = new ComWrapperFactory();

        // IDotnetWrapper inner object to wrapper object cache
        private static Hashtable innerToWrapperCache = new Hashtable();

        // keep track of the number of wrappers removed to determine if GC should be suggested
        private static int removedWrappersCount = 0;

        // default WrapperFactory plugin
        private static IWrapperGenerator wrapperGen = null;

        private ComWrapperFactory()
        {
            GarbageCollector.AddCleanupClass(this);
        }

        #region public static methods

        /// <summary>
        /// Get the wrapper object for pure dotnet inner object. If the wrapper object does 
        /// not exist in the cache then it will be created. If the inner object already has
        /// a wrapper cached then the existing wrapper object is returned.
        /// </summary>
        /// <param name="pureInstance">dotnet object to be wrapped</param>
        /// <returns>cached or wrapper</returns>
        public static object GetWrapperForObject(object pureInstance)
        {
            // A null argument falls through both branches and returns null.
            object TrueObject = null;

            //First test to see if the object is already a wrapper
            IDotnetWrapper wrapper = pureInstance as IDotnetWrapper;
            // A remoting proxy that implements IDotnetWrapper is not asked for its COM object. It
            // goes through the cache like any other object.
            if ((null != wrapper) && (!RemotingServices.IsTransparentProxy(wrapper)))
            {
                TrueObject = wrapper.GetExternalCOMObject();
            }
            else if (null != pureInstance)
            {
                WeakReference cachedWrapper = null;
                // Every method here locks the inner object first and the cache second. Keep that
                // order everywhere so two threads never hold the pair in opposite order.
                lock (pureInstance)
                {
                    lock (innerToWrapperCache)
                    {
                        cachedWrapper = (WeakReference)innerToWrapperCache[pureInstance];
                    }

                    if (null != cachedWrapper)
                    {
                        TrueObject = cachedWrapper.Target;
                        // A hit is stale when the wrapper was collected or now wraps a different
                        // pure object. The cast assumes every cached target implements
                        // IComWrapper.
                        if ((null == TrueObject) || (!ReferenceEquals(((IComWrapper)TrueObject).PureDotnetObject, pureInstance)))
                        {
                            // stale cache hit
                            ReleaseWrapperObject(pureInstance);
                            TrueObject = null;
                        }
                    }
                    else
                    {
                        TrueObject = null;
                    }

                    if (null == TrueObject)
                    {
                        if (null == wrapperGen)
                        {
                            // The generator is loaded by type name on the first cache miss and
                            // reused after that.
                            Type generatorType = AssemblyUtil.GetType("Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil.WrapperFactory");
                            wrapperGen = (IWrapperGenerator)Activator.CreateInstance(generatorType);
                        }

                        CreateObjectInstance newWrapperInstance = wrapperGen.GetWrapperFor(pureInstance, null);

                        // When no wrapper class is configured, the method returns null.
                        if (null == newWrapperInstance)
                        {
                            Log.LogWarning(LogEvent.COMWRAPPERFACTORY, "No wrapper class configured for pure class < " + pureInstance.GetType() + " >");

                            //This will help identify in what case this happens.
                            Log.LogStackTrace(LogEvent.COMWRAPPERFACTORY, null);
                        }
                        else
                        {
                            try
                            {
                                TrueObject = newWrapperInstance.Invoke();
                                //wrapper of pure object created.
                                ((IComWrapper)TrueObject).PureDotnetObject = pureInstance;

                                if (LogEvent.COMWRAPPERFACTORY.isOn)
                                {
                                    Log.LogInfo(LogEvent.COMWRAPPERFACTORY, string.Format("Create ComWrapper {0}", newWrapperInstance));
                                }
                            }
                            catch (Exception ex)
                            {
                                string message = "Could not instantiate COM coclass " + newWrapperInstance;
                                Log.LogWarning(LogEvent.COMWRAPPERFACTORY, message, ex);
                            }
                        }
                    }
                }
            }

            return TrueObject;
        }

        /// <summary>
        /// Cache the com wrapper for this inner object.  If the com wrapper
        /// already exists for this inner object then it will be replaced by
        /// this wrapper.  This is used to register a wrapper managed outside
        /// this cache mechanism.
        /// </summary>
        /// <param name="innerObject">inner object of the new wrapper being created</param>
        /// <param name="comWrapper">wrapper object to cache</param>
        public static void CacheWrapperObject(object innerObject, IComWrapper comWrapper)
        {
            if ((null != innerObject) && (null != comWrapper))
            {
                lock (innerObject)
                {
                    lock (innerToWrapperCache)
                    {
                        // A WeakReference lets the wrapper be collected while it is still cached.
                        // Any earlier entry for this inner object is overwritten.
                        innerToWrapperCache[innerObject] = new WeakReference(comWrapper);
                    }
                }
            }
        }

        /// <summary>
        /// Release the SCE wrapper object for this inner object.
        /// </summary>
        /// <param name="innerObject">inner object of SCE wrapper</param>
        public static void ReleaseWrapperObject(object innerObject)
        {
            if (null != innerObject)
            {
                lock (innerObject)
                {
                    if (innerToWrapperCache.ContainsKey(innerObject))
                    {
                        lock (innerToWrapperCache)
                        {
                            innerToWrapperCache.Remove(innerObject);
                            removedWrappersCount++;
                        }
                        // A cleanup is only suggested when an entry was actually removed.
                        GarbageCollector.SuggestCleanup();
                    }
                }
            }
        }

        #endregion

        #region methods for ICleanup interface

        /// <summary>
        /// Belonging to cleanup after, we will use the WeakReferences, therefore, we should also implement ICleanup in this class to make this work properly.
        /// </summary>
        public int Cleanup(CleanupMode mode)
        {
            // OFF skips the scan and leaves removedWrappersCount untouched, so those removals are
            // reported by the next real cleanup.
            if (mode == CleanupMode.OFF)
            {
                return 0;
            }

            int cacheSize = innerToWrapperCache.Count;
            int inactive;
            bool forceGCNeeded = false;
            object innerObj;

            // The shift binds looser than the addition, so the capacity is (10 + cacheSize) >> 4.
            // For example, 150 entries give 160 >> 4 = 10 slots. It is only an initial capacity,
            // and the list grows as needed.
            ArrayList inactiveWrappers = new ArrayList(10 + cacheSize >> 4);

            Hashtable topItems = new Hashtable();

            WeakReference weakReference;
            try
            {
                ArrayList	al;
                lock ( innerToWrapperCache )
                {
                    // Copy the keys under the lock so the scan works on a snapshot while other
                    // threads keep changing the cache.
                    al = new ArrayList( innerToWrapperCache.Keys );
                }

                for (int index = 0; index < al.Count; index++)
                {
                    innerObj = al[index];
                    weakReference = innerToWrapperCache[innerObj] as WeakReference;

                    if (weakReference != null)
                    {
                        // A collected target marks the entry for removal in the second pass.
                        if (weakReference.Target == null)
                        {
                            inactiveWrappers.Add(innerObj);
                        }
                        else if (LogEvent.COMWRAPPERFACTORYDETAILS.isOn)
                        {
                            string type = innerObj.GetType().ToString();
                            if (!topItems.ContainsKey(type))
                            {
                                topItems[type] = 0;
                            }
                            topItems[type] = (int)topItems[type] + 1;
                        }
                    }
                }
            }
            catch (OutOfMemoryException ex)
            {
                // The scan stops here. Entries found before the failure are still removed below.
                forceGCNeeded = true;
                Log.LogInfo(LogEvent.COMWRAPPERFACTORY, "out of memory exception occured, forcing garbage collection", ex);
            }
            catch (Exception ex)
            {
                if (LogEvent.COMWRAPPERFACTORY.isOn)
                {
                    Log.LogInfo(LogEvent.COMWRAPPERFACTORY, ex.Message, ex);
                }
            }
            inactive = inactiveWrappers.Count;

            if (LogEvent.COMWRAPPERFACTORYDETAILS.isOn)
            {
                StringBuilder message = new StringBuilder();
                message.Append("Removing ");
                message.Append(inactive);
                message.Append("/");
                message.Append(cacheSize);
                message.Append(" innerToWrapperCache");
                message.Append(" RetainedWrappers Count: ");
                message.Append(cacheSize - inactive);
                Log.LogInfo(LogEvent.COMWRAPPERFACTORY, message.ToString());

                StringBuilder retainedTypes = new StringBuilder(100);
                foreach (DictionaryEntry entry in topItems)
                {
                    string type = (string)entry.Key;
                    int count = (int)entry.Value;
                    retainedTypes.Append(string.Format("Retained Type : {0}  Total number of instances : {1}", type, count));
                    retainedTypes.Append(Environment.NewLine);
                }
                Log.LogInfo(LogEvent.COMWRAPPERFACTORYDETAILS, retainedTypes.ToString());
            }

            if (inactive > 0)
            {
                for (int index = 0; index < inactive; index++)
                {
                    innerObj = inactiveWrappers[index];
                    lock (innerObj)
                    {
                        lock (innerToWrapperCache)
                        {
                            weakReference = innerToWrapperCache[innerObj] as WeakReference;
                            // Check again under both locks, because the wrapper may have been
                            // re-cached between the scan and this removal.
                            if ((weakReference != null) && (weakReference.Target == null))
                            {
                                innerToWrapperCache.Remove(innerObj);
                                removedWrappersCount++;
                            }
                        }
                    }
                }
            }

            int removedCount;
            lock (innerToWrapperCache)
            {
                // This reads and resets the count in one step under the cache lock. It includes
                // removals made by ReleaseWrapperObject since the last cleanup.
                removedCount = removedWrappersCount;
                removedWrappersCount = 0;
            }
            // Integer division, so removals below the hint ratio add nothing until later calls
            // build up more. For example, 25 removals with a ratio of 10 give 2. An out-of-memory
            // during the scan adds the full threshold so a collection is suggested.
            return (removedCount / GarbageCollector.WrapperToGcHintRatio) + (forceGCNeeded ? GarbageCollector.GcSuggestThreshold : 0);
        }

        #endregion
    }
}
