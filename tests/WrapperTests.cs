/*
 * Exercises both directions of the COM/.NET wrapping. COM stubs, exposed as interface pointers
 * through InterfacePointer, are turned into pure .NET wrappers by PureDotnetWrapperFactory. Pure
 * .NET objects are turned into COM pointers by ComUtils and ComWrapperFactory. Most assertions
 * check identity: a wrapper leads back to the exact object it wraps, and repeated requests yield
 * the same wrapper. The cleanup tests make wrappers on a separate thread, drop them and force
 * collection. They then call GarbageCollector.SuggestCleanup and read the Trace output switched on
 * through WallSettings to see cache entries and notify listeners removed.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using ComStubs;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue;
using Zentevik.EvvaVex.Private.Base.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;

namespace Com2Dotnet.Tests
{
    /// <summary>
    /// The factory caches are static and shared by every test here. That is why the cleanup checks
    /// match removal counts with patterns such as a nonzero numerator rather than exact totals.
    /// </summary>
    public class WrapperTests
    {
        // COM object -> pure .NET wrapper.
        [Fact]
        public void ComObjectsGetOnePureWrapperEach()
        {
            JobStub job = new JobStub();
            JobQueueStub queue = new JobQueueStub();
            // Each stub is exposed under the interface GUID its wrapper type expects. The pointers
            // live only to the end of the using block, before the zero-pointer check below.
            using (InterfacePointer jobPointer = new InterfacePointer(job, ComUtils.IPMSJobGuid))
            using (InterfacePointer queuePointer = new InterfacePointer(queue, ComUtils.IPMSJobQueueGuid))
            {
                object wrapper = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(jobPointer.Pointer, "CPMSJob");

                Assert.IsAssignableFrom<IJob>(wrapper);
                Assert.Same(job, Com.ComBehind(wrapper));
                // A second request for the same pointer must return the identical wrapper, so
                // wrappers are cached per COM object.
                Assert.Same(wrapper, PureDotnetWrapperFactory.GetPureDotnetWrapperFor(jobPointer.Pointer, "CPMSJob"));

                // The queue is requested under the type name "unknown", yet its wrapper must
                // implement IJobQueue. The component type derived at runtime, CPMSJobQueue, is
                // what decides the wrapper here.
                Assert.Equal("CPMSJobQueue", PureDotnetWrapperFactory.RuntimeDeriveComponentType(queue));
                object queueWrapper = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(queuePointer.Pointer, "unknown");
                Assert.IsAssignableFrom<IJobQueue>(queueWrapper);
                Assert.Same(queue, Com.ComBehind(queueWrapper));
            }
            // A zero pointer yields null rather than an exception.
            Assert.Null(PureDotnetWrapperFactory.GetPureDotnetWrapperFor(IntPtr.Zero, "CPMSJob"));
        }

        [Fact]
        public void HyperArraysAreDerivedAndWrappedUnderTheirComponentType()
        {
            HyperArrayValueStub value = new HyperArrayValueStub();
            using (InterfacePointer valuePointer = new InterfacePointer(value, ComUtils.IPMSDataAttributeValueGuid))
            {
                // The value stub is handed over only as a data attribute value but is still
                // derived as CPMSHyperArray, and wrapping under that type reaches the stub.
                Assert.Equal("CPMSHyperArray", PureDotnetWrapperFactory.RuntimeDeriveComponentType(value));
                Assert.Same(value, Com.ComBehind(PureDotnetWrapperFactory.GetPureDotnetWrapperFor(valuePointer.Pointer, "CPMSHyperArray")));
            }
        }

        [Fact]
        public void DataObjectsAreNarrowedToTheKindTheySupport()
        {
            PersistentDataObjectStub persistent = new PersistentDataObjectStub();
            HierarchicalDataObjectStub hierarchical = new HierarchicalDataObjectStub();
            // The Wall flag turns on the factory's trace lines that the Contains checks below
            // read. The capture is created first so it is already listening.
            using (TraceCapture trace = new TraceCapture())
            using (new WallSettings("PUREDOTNETWRAPPERFACTORY=true"))
            using (InterfacePointer persistentPointer = new InterfacePointer(persistent, ComUtils.IPMSDataObjectGuid))
            using (InterfacePointer hierarchicalPointer = new InterfacePointer(hierarchical, ComUtils.IPMSDataObjectGuid))
            {
                // The caller asks for CPMSDataObject while the stub is persistent. The trace
                // reports both names, and the returned wrapper is still usable as IDataObject.
                object wrapper = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(persistentPointer.Pointer, "CPMSDataObject");
                // The result is discarded; only the trace line it produces is checked.
                PureDotnetWrapperFactory.GetPureDotnetWrapperFor(hierarchicalPointer.Pointer, "CPMSHierarchicalDataObject");

                Assert.IsAssignableFrom<IDataObject>(wrapper);
                Assert.Same(persistent, Com.ComBehind(wrapper));
                Assert.Contains("componentType is CPMSDataObject, actualCompType is CPMSPersistentDataObject", trace.Text);
                Assert.Contains("componentType is CPMSHierarchicalDataObject, actualCompType is CPMSHierarchicalDataObject", trace.Text);
            }
        }

        [Fact]
        public void OurOwnComWrappersGiveBackTheirPureObjectAndUnknownTypesNothing()
        {
            PureJob pureJob = new PureJob();
            IntPtr pointer;
            // The out pointer belongs to the test and must be released, hence the finally block.
            ComUtils.returnPureAsRequestedCOMInterface(pureJob, ComUtils.IPMSJobGuid, out pointer);
            try
            {
                // A pointer to the framework's own COM wrapper unwraps to the original pure object
                // instead of getting a new .NET wrapper.
                Assert.Same(pureJob, PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pointer, "CPMSJob"));
            }
            finally
            {
                ComUtils.Release(pointer);
            }

            using (TraceCapture trace = new TraceCapture())
            using (InterfacePointer jobPointer = new InterfacePointer(new JobStub(), ComUtils.IPMSJobGuid))
            {
                // CPMSEnumerator has no registered wrapper class, so the factory returns null and
                // writes a trace line rather than throwing.
                Assert.Null(PureDotnetWrapperFactory.GetPureDotnetWrapperFor(jobPointer.Pointer, "CPMSEnumerator"));
                Assert.Contains("No wrapper classname registered for: CPMSEnumerator", trace.Text);
            }
        }

        [Fact]
        public void ArraysAndPairsOfPointersAreWrappedAtOnce()
        {
            JobStub first = new JobStub(), second = new JobStub();
            JobQueueStub queue = new JobQueueStub();
            PureJob pureJob = new PureJob();
            IntPtr ourWrapper;
            // This pointer is released only after the using block, once every batch call that
            // reuses it is done.
            ComUtils.returnPureAsRequestedCOMInterface(pureJob, ComUtils.IPMSJobGuid, out ourWrapper);
            using (InterfacePointer firstPointer = new InterfacePointer(first, ComUtils.IPMSJobGuid))
            using (InterfacePointer secondPointer = new InterfacePointer(second, ComUtils.IPMSJobGuid))
            using (InterfacePointer queuePointer = new InterfacePointer(queue, ComUtils.IPMSJobQueueGuid))
            {
                object[] wrappers = new object[4];
                // The count 4 covers all entries, and results land in the parallel array. The zero
                // slot stays null, and the framework's own wrapper gives back the pure object.
                PureDotnetWrapperFactory.GetPureDotnetWrappersFor(
                    new[] { firstPointer.Pointer, IntPtr.Zero, secondPointer.Pointer, ourWrapper }, 4, "CPMSJob", wrappers);
                Assert.Same(first, Com.ComBehind(wrappers[0]));
                Assert.Null(wrappers[1]);
                Assert.Same(second, Com.ComBehind(wrappers[2]));
                Assert.Same(pureJob, wrappers[3]);

                object a, b, c;
                // The pair overload reuses the cache: firstPointer was wrapped in the batch above,
                // so b must be the same object as wrappers[0].
                PureDotnetWrapperFactory.GetPureDotnetWrappersFor(queuePointer.Pointer, "CPMSJobQueue", out a, firstPointer.Pointer, "CPMSJob", out b);
                Assert.Same(queue, Com.ComBehind(a));
                Assert.Same(wrappers[0], b);

                // The three-pair overload treats a zero pointer in the middle the same way,
                // leaving only that output null.
                PureDotnetWrapperFactory.GetPureDotnetWrappersFor(queuePointer.Pointer, "CPMSJobQueue", out a,
                    IntPtr.Zero, "CPMSJob", out b, ourWrapper, "CPMSJob", out c);
                Assert.Same(queue, Com.ComBehind(a));
                Assert.Null(b);
                Assert.Same(pureJob, c);
            }
            ComUtils.Release(ourWrapper);
        }

        // Pure .NET object -> COM.
        [Fact]
        public void PureObjectsGetOneComWrapperEach()
        {
            PureJob pureJob = new PureJob();
            IntPtr first, second;
            // Two requests for the same pure object and interface give two pointers that must lead
            // to one COM wrapper.
            ComUtils.returnPureAsRequestedCOMInterface(pureJob, ComUtils.IPMSJobGuid, out first);
            ComUtils.returnPureAsRequestedCOMInterface(pureJob, ComUtils.IPMSJobGuid, out second);
            try
            {
                object wrapper = Marshal.GetObjectForIUnknown(first);
                Assert.Same(pureJob, ((IComWrapper)wrapper).PureDotnetObject);
                Assert.Same(wrapper, Marshal.GetObjectForIUnknown(second));
                // ComWrapperFactory hands back that same wrapper, so there is one COM wrapper per
                // pure object.
                Assert.Same(wrapper, ComWrapperFactory.GetWrapperForObject(pureJob));
            }
            finally
            {
                ComUtils.Release(first);
                ComUtils.Release(second);
            }

            IntPtr none;
            // PureJob does not implement IJobQueue, so a single request throws. The batch variant
            // below writes zero instead.
            Assert.Throws<ArgumentException>(() => ComUtils.returnPureAsRequestedCOMInterface(pureJob, ComUtils.IPMSJobQueueGuid, out none));
            // A null object gives a zero pointer without throwing.
            ComUtils.returnPureAsRequestedCOMInterface(null, ComUtils.IPMSJobGuid, out none);
            Assert.Equal(IntPtr.Zero, none);
        }

        [Fact]
        public void PureObjectsWithoutTheInterfaceGiveZeroInABatch()
        {
            PureJob first = new PureJob(), last = new PureJob();
            IntPtr[] pointers = new IntPtr[3];
            // PureDataObject lacks IJob, so its slot gets zero while the other entries are still
            // converted.
            ComUtils.ReturnPureAsRequestedCOMInterfaces(new object[] { first, new PureDataObject(), last }, ComUtils.IPMSJobGuid, pointers);
            try
            {
                Assert.Same(first, ((IComWrapper)Marshal.GetObjectForIUnknown(pointers[0])).PureDotnetObject);
                Assert.Equal(IntPtr.Zero, pointers[1]);
                Assert.Same(last, ((IComWrapper)Marshal.GetObjectForIUnknown(pointers[2])).PureDotnetObject);
            }
            finally
            {
                // The whole array is released, including its zero entry.
                ComUtils.ReleaseArray(pointers);
            }
        }

        [Fact]
        public void PureWrappersOfComObjectsGoBackAsTheComObject()
        {
            JobStub job = new JobStub();
            object wrapper;
            using (InterfacePointer jobPointer = new InterfacePointer(job, ComUtils.IPMSJobGuid))
            {
                // The pointer is disposed right after wrapping, while the wrapper keeps its
                // reference to the stub for the conversion below.
                wrapper = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(jobPointer.Pointer, "CPMSJob");
            }

            IntPtr[] pointers = new IntPtr[3];
            // Three cases in one batch: a .NET wrapper of a COM object goes back as that COM
            // object, null gives zero, and a fresh pure object gets a new COM wrapper.
            ComUtils.ReturnPureAsRequestedCOMInterfaces(new object[] { wrapper, null, new PureJob() }, ComUtils.IPMSJobGuid, pointers);
            try
            {
                Assert.Same(job, Marshal.GetObjectForIUnknown(pointers[0]));
                Assert.Equal(IntPtr.Zero, pointers[1]);
                // Only the interface is checked, because the COM wrapper for the new PureJob is
                // created by this call.
                Assert.IsAssignableFrom<IPMSJob>(Marshal.GetObjectForIUnknown(pointers[2]));
            }
            finally
            {
                ComUtils.ReleaseArray(pointers);
            }
        }

        // Cache cleanup. Mono scans stacks conservatively: wrappers to be collected are made on a thread of their own.
        private static WeakReference MakeAndForget(Func<object> make)
        {
            WeakReference reference = null;
            // The only strong reference to the made object lives on the other thread's stack,
            // which is gone after Join. The caller keeps just the weak reference.
            Thread thread = new Thread(() => reference = new WeakReference(make()));
            thread.Start();
            thread.Join();
            return reference;
        }

        private static WeakReference WrapAndForget(object comObject, ConnectionPointSinkSubscriber listener)
        {
            return MakeAndForget(() =>
            {
                using (InterfacePointer pointer = new InterfacePointer(comObject, ComUtils.IPMSJobGuid))
                {
                    object wrapper = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pointer.Pointer, "CPMSJob");
                    // A null listener caches the wrapper without any notify listener attached.
                    if (listener != null)
                    {
                        // Ties the listener to the wrapper, so cleanup can unadvise the listener
                        // once the wrapper is collected.
                        PureDotnetWrapperFactory.CacheNotifyListener(listener, (IDotnetWrapper)wrapper);
                    }
                    return wrapper;
                }
            });
        }

        private static void Collect(params WeakReference[] references)
        {
            // Two rounds are run because finalizers run after the first collection can free more
            // objects. Every reference must be dead, or the cleanup checks would test nothing.
            for (int i = 0; i < 2; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            foreach (WeakReference reference in references)
            {
                Assert.False(reference.IsAlive);
            }
        }

        [Fact]
        public void CleanupDropsCollectedWrappersAndUnadvisesTheirListeners()
        {
            JobStub job = new JobStub(ComUtils.IPMSJobNotifyGuid);
            PureJob pureJob = new PureJob();
            // After this listener and the wrapper below exist, the stub is expected to hold
            // exactly one sink under the notify GUID.
            JobComToDotnetListener listener = new JobComToDotnetListener(job, ref ComUtils.IPMSJobNotifyGuid);
            WeakReference pureWrapper = WrapAndForget(job, listener);
            WeakReference comWrapper = MakeAndForget(() => ComWrapperFactory.GetWrapperForObject(pureJob));
            Assert.Equal(1, job.SinkCount(ComUtils.IPMSJobNotifyGuid));
            Collect(pureWrapper, comWrapper);
            object retained;
            using (InterfacePointer pointer = new InterfacePointer(new JobStub(), ComUtils.IPMSJobGuid))
            {
                // This wrapper stays alive, so the detailed trace must list its type as retained.
                retained = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pointer.Pointer, "CPMSJob");
            }

            using (TraceCapture trace = new TraceCapture())
            using (new WallSettings("PUREDOTNETWRAPPERFACTORY=true", "PUREDOTNETFACTORYDETAILS=true", "COMWRAPPERFACTORYDETAILS=true"))
            {
                // The first pass, with all flags on, must unadvise the dead wrapper's listener,
                // leaving zero sinks. It must report nonzero removals such as "Removing 1/3" for
                // notify listeners and both factory caches.
                GarbageCollector.SuggestCleanup();

                Assert.Equal(0, job.SinkCount(ComUtils.IPMSJobNotifyGuid));
                Assert.Matches(@"Removing [1-9]\d*/\d+ notifyListeners", trace.Text);
                Assert.Matches(@"INFO PUREDOTNETFACTORYDETAILS\(71200.14\): Removing [1-9]\d*/\d+ innerToWrapperCache", trace.Text);
                Assert.Contains("Retained Type : " + retained.GetType() + "  Total number of instances : ", trace.Text);
                Assert.Matches(@"INFO COMWRAPPERFACTORY\(71200.6\): Removing [1-9]\d*/\d+ innerToWrapperCache", trace.Text);
            }

            using (TraceCapture trace = new TraceCapture())
            using (new WallSettings("PUREDOTNETFACTORYDETAILS=true", "COMWRAPPERFACTORYDETAILS=true"))
            {
                // The first pass already dropped the collected entries. So the pure factory writes
                // no removal line here and the COM factory reports zero removed.
                GarbageCollector.SuggestCleanup();

                Assert.DoesNotContain("INFO PUREDOTNETFACTORYDETAILS(71200.14): Removing", trace.Text);
                Assert.Contains("INFO COMWRAPPERFACTORY(71200.6): Removing 0/", trace.Text);
            }
        }

        [Fact]
        public void CleanupModesOffAndNoneLeaveTheCachesAlone()
        {
            // The pure factory is built through its non-public constructor, and the COM factory is
            // read from its private static singleton field, so Cleanup can be called directly with
            // a chosen mode.
            ICleanup pureFactory = (ICleanup)Activator.CreateInstance(typeof(PureDotnetWrapperFactory), true);
            ICleanup comFactory = (ICleanup)typeof(ComWrapperFactory).GetField("singleton", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            WeakReference pureWrapper = WrapAndForget(new JobStub(), null);
            WeakReference comWrapper = MakeAndForget(() => ComWrapperFactory.GetWrapperForObject(new PureJob()));
            Collect(pureWrapper, comWrapper);

            using (TraceCapture trace = new TraceCapture())
            using (new WallSettings("PUREDOTNETFACTORYDETAILS=true", "COMWRAPPERFACTORYDETAILS=true"))
            {
                // The NONE and OFF modes must return zero and write no trace. The SuggestCleanup
                // call below still finds the collected entries, which shows those modes left the
                // caches untouched.
                Assert.Equal(0, pureFactory.Cleanup(CleanupMode.NONE));
                Assert.Equal(0, comFactory.Cleanup(CleanupMode.OFF));
                Assert.Equal("", trace.Text);

                GarbageCollector.SuggestCleanup();
                Assert.Contains("INFO PUREDOTNETFACTORYDETAILS(71200.14): Removing", trace.Text);
                Assert.Matches(@"INFO COMWRAPPERFACTORY\(71200.6\): Removing [1-9]", trace.Text);
            }
        }

        [Fact]
        public void UnadviseNotifyListenerUnadvisesAtOnce()
        {
            JobStub job = new JobStub(ComUtils.IPMSJobNotifyGuid);
            JobComToDotnetListener listener = new JobComToDotnetListener(job, ref ComUtils.IPMSJobNotifyGuid);
            object wrapper;
            using (InterfacePointer pointer = new InterfacePointer(job, ComUtils.IPMSJobGuid))
            {
                wrapper = PureDotnetWrapperFactory.GetPureDotnetWrapperFor(pointer.Pointer, "CPMSJob");
            }
            PureDotnetWrapperFactory.CacheNotifyListener(listener, (IDotnetWrapper)wrapper);

            // Unadvising is requested directly instead of waiting for a cleanup pass.
            PureDotnetWrapperFactory.UnadviseNotifyListener(listener);

            Assert.Equal(0, job.SinkCount(ComUtils.IPMSJobNotifyGuid));
            // Keeps the wrapper alive up to here, so the zero sink count can only come from the
            // explicit unadvise and not from collection.
            GC.KeepAlive(wrapper);
        }
    }
}
