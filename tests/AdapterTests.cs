/*
 * Tests that each notification adapter turns a .NET event call into calls of its COM delegates
 * with the expected arguments. The constructor registers pure objects under short names. Each
 * delegate maps the interface pointer it gets back to that name through Com.PureBehind, maps the
 * IID to an interface name, and appends one text line to seen. AssertSeen then checks the whole
 * ordered list of lines. Two tests feed the adapters into component control listeners to check the
 * round trip. The last test checks that adapters drop a COM delegate that throws and keep calling
 * the others.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ComStubs;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationAdapters;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;

namespace Com2Dotnet.Tests
{
    /// <summary>
    /// A ComponentStub that also implements IPMSDataControl; it is the COM object behind the sender
    /// wrapper in the field service test, so that test can compare the pointer it gets back against
    /// it.
    /// </summary>
    public class DataControlStub : ComponentStub, IPMSDataControl { }

    // .NET events reach COM delegates with interface pointers of the pure objects' COM wrappers.
    public class AdapterTests
    {
        /// <summary>
        /// Lines recorded by the delegates, in call order. xUnit builds a new instance of this
        /// class for each test, so every test starts with an empty list.
        /// </summary>
        private readonly List<string> seen = new List<string>();
        /// <summary>
        /// Maps each registered pure object to its test name. The indexer throws
        /// KeyNotFoundException for an object that was never passed to Named, so a delegate that
        /// receives the wrong object records no line and the test fails.
        /// </summary>
        private readonly Dictionary<object, string> names = new Dictionary<object, string>();
        /// <summary>
        /// Only these seven IIDs are known to Name; a pointer passed with any other IID makes the
        /// lookup throw, so a wrong IID shows up as a failed test.
        /// </summary>
        private readonly Dictionary<Guid, string> iids = new Dictionary<Guid, string>
        {
            { ComUtils.IPMSJobGuid, "IPMSJob" }, { ComUtils.IPMSJobQueueGuid, "IPMSJobQueue" },
            { ComUtils.IPMSJobSchedulerGuid, "IPMSJobScheduler" }, { ComUtils.IPMSPerformerGuid, "IPMSPerformer" },
            { ComUtils.IPMSServiceStatusGuid, "IPMSServiceStatus" }, { ComUtils.IPMSDataObjectGuid, "IPMSDataObject" },
            { ComUtils.IPMSDataAttributeValueGuid, "IPMSDataAttributeValue" }
        };

        private readonly PureJob job;
        private readonly PureJobQueue queue;
        private readonly PurePerformer performer;
        private readonly PureDataObject dataObject;
        /// <summary>
        /// result and dataObject are two separate PureDataObject instances, so the expected lines
        /// can tell which argument went to which slot.
        /// </summary>
        private readonly PureDataObject result;

        public AdapterTests()
        {
            // These five objects are registered before every test; tests that need another object,
            // such as the scheduler or a value, register it themselves.
            job = Named(new PureJob(), "job");
            queue = Named(new PureJobQueue(), "queue");
            performer = Named(new PurePerformer(), "performer");
            dataObject = Named(new PureDataObject(), "dataObject");
            result = Named(new PureDataObject(), "result");
        }

        /// <summary>
        /// Registers the object and returns that same object, so a registration can be written
        /// inline. Registering an object a second time overwrites its name.
        /// </summary>
        private T Named<T>(T pure, string name)
        {
            names[pure] = name;
            return pure;
        }

        /// <summary>
        /// The IID and the name of the pure object behind a pointer handed to COM.
        /// </summary>
        private string Name(Guid iid, IntPtr pointer)
        {
            // For example, the pointer made for queue together with ComUtils.IPMSJobQueueGuid
            // gives "IPMSJobQueue:queue".
            return iids[iid] + ":" + names[Com.PureBehind(pointer)];
        }

        private void See(params object[] parts)
        {
            // Each part is converted with ToString and the parts are joined by single spaces, so
            // See("created", 2, "a,b") records "created 2 a,b". Float parts use the current
            // culture's format, so expected values such as 0.5 assume a dot as the decimal
            // separator.
            seen.Add(string.Join(" ", parts));
        }

        private void AssertSeen(params string[] expected)
        {
            // xUnit compares the two sequences element by element, so the order and the count of
            // calls must both match.
            Assert.Equal(expected, seen);
        }

        [Fact]
        public void DataObjectEventsReachCom()
        {
            DataObjectNotifyAdapter adapter = new DataObjectNotifyAdapter();
            adapter.DataObjectUpdatedDelegate = roid => See("updated", roid);
            adapter.DataObjectDeletedDelegate = roid => See("deleted", roid);

            // Each adopted call hands its id string unchanged to the delegate of the same kind.
            adapter.AdoptedDataObjectUpdatedEvent("r1");
            adapter.AdoptedDataObjectDeletedEvent("r2");

            AssertSeen("updated r1", "deleted r2");
        }

        [Fact]
        public void RepositoryEventsReachCom()
        {
            DataRepositoryNotifyAdapter adapter = new DataRepositoryNotifyAdapter();
            adapter.DataCreatedDelegate = (n, list) => See("created", n, string.Join(",", list));
            adapter.DataUpdatedDelegate = (n, list) => See("updated", n, string.Join(",", list));
            adapter.DataDeletedDelegate = (n, list) => See("deleted", n, string.Join(",", list));

            // The expected lines show that the adapter passes the list's length before the list
            // itself: two ids give n = 2.
            adapter.AdoptedDataCreatedEvent(new[] { "a", "b" });
            adapter.AdoptedDataUpdatedEvent(new[] { "c" });
            adapter.AdoptedDataDeletedEvent(new[] { "d", "e", "f" });

            AssertSeen("created 2 a,b", "updated 1 c", "deleted 3 d,e,f");
        }

        [Fact]
        public void ChildrenEventsReachCom()
        {
            DataChildrenNotifyAdapter adapter = new DataChildrenNotifyAdapter();
            adapter.DataChildrenCreatedDelegate = (parent, n, list) => See("created", parent, n, string.Join(",", list));
            adapter.DataChildrenUpdatedDelegate = (parent, n, list) => See("updated", parent, n, string.Join(",", list));
            adapter.DataChildrenDeletedDelegate = (parent, n, list) => See("deleted", parent, n, string.Join(",", list));

            // The parent id comes first, then the count and the ids; the last call uses parent q
            // to show that the parent is passed per call.
            adapter.AdoptedDataChildrenCreatedEvent("p", new[] { "a", "b" });
            adapter.AdoptedDataChildrenUpdatedEvent("p", new[] { "c" });
            adapter.AdoptedDataChildrenDeletedEvent("q", new[] { "d" });

            AssertSeen("created p 2 a,b", "updated p 1 c", "deleted q 1 d");
        }

        [Fact]
        public void FieldServiceStateChangesReachComWithTheSenderAsDataControl()
        {
            DataControlStub control = new DataControlStub();
            // The sender is a DataObjectWrapper whose external COM object is the stub, so the
            // adapter can pass that stub's pointer.
            DataObjectWrapper sender = new DataObjectWrapper();
            sender.SetExternalCOMObject(control);
            FieldServiceStateChangedNotifyAdapter adapter = new FieldServiceStateChangedNotifyAdapter();
            // s is the sender pointer and data is the pointer for the state object; the delegate
            // gets no IID for data, so the test supplies IPMSDataObjectGuid itself.
            adapter.ValueChangedDelegate = (s, data) =>
                See(s == IntPtr.Zero ? "no sender" : ReferenceEquals(control, Marshal.GetObjectForIUnknown(s)).ToString(), Name(ComUtils.IPMSDataObjectGuid, data));

            adapter.AdoptedFieldServiceStateChanged(sender, result);
            // A PureJob sender is expected to arrive as IntPtr.Zero, while the state object still
            // arrives as its COM pointer.
            adapter.AdoptedFieldServiceStateChanged(new PureJob(), dataObject);

            AssertSeen("True IPMSDataObject:result", "no sender IPMSDataObject:dataObject");
        }

        [Fact]
        public void JobEventsReachCom()
        {
            JobNotifyAdapter adapter = new JobNotifyAdapter();
            adapter.ValueChangedDelegate = (ref Guid iid, IntPtr p, int status, int progress, int completion) => See(Name(iid, p), status, progress, completion);

            // The status is a plain number cast to JobStatus; the expected line shows it arrives
            // as the int 3, with progress 40 and completion 100 unchanged.
            adapter.AdoptedEvent(job, (JobStatus)3, 40, 100);

            AssertSeen("IPMSJob:job 3 40 100");
        }

        [Fact]
        public void EligibleJobEventsReachCom()
        {
            JobQueueEligibleJobNotifyAdapter adapter = new JobQueueEligibleJobNotifyAdapter();
            adapter.EligibleJobDelegate = (ref Guid iid1, IntPtr q, ref Guid iid2, IntPtr j) => See(Name(iid1, q), Name(iid2, j));

            // The queue's IID and pointer come first and the job's second, as the expected line
            // "IPMSJobQueue:queue IPMSJob:job" checks.
            adapter.AoptedEvent(queue, job);

            AssertSeen("IPMSJobQueue:queue IPMSJob:job");
        }

        [Fact]
        public void JobQueueEventsReachCom()
        {
            JobQueueNotifyAdapter adapter = new JobQueueNotifyAdapter();
            adapter.JobQueueJobAddedDelegate = (ref Guid iid1, IntPtr q, ref Guid iid2, IntPtr j) => See("added", Name(iid1, q), Name(iid2, j));
            adapter.JobQueueJobRemovedDelegate = (ref Guid iid1, IntPtr q, ref Guid iid2, IntPtr j) => See("removed", Name(iid1, q), Name(iid2, j));
            adapter.JobQueueStatusDelegate = (ref Guid iid, IntPtr q, int disabled) => See("status", Name(iid, q), disabled);

            adapter.AdoptedJobAddedEvent(queue, job);
            adapter.AdoptedJobRemovedEvent(queue, job);
            // The bool flag reaches COM as an int: true becomes 1 and false becomes 0.
            adapter.AdoptedJobStatusEvent(queue, true);
            adapter.AdoptedJobStatusEvent(queue, false);

            AssertSeen("added IPMSJobQueue:queue IPMSJob:job", "removed IPMSJobQueue:queue IPMSJob:job",
                "status IPMSJobQueue:queue 1", "status IPMSJobQueue:queue 0");

            // a job whose COM object is no IPMSJob fails the notification, which is traced as left once
            JobWrapper notAJob = new JobWrapper();
            // A JobQueueStub does not implement IPMSJob, so this wrapper's COM object cannot give
            // the job interface the notification needs.
            notAJob.SetExternalCOMObject(new JobQueueStub());
            // Reads the private static Hashtable of ComUtils by name. If the field is renamed,
            // GetField returns null and GetValue throws a NullReferenceException.
            Hashtable logFlags = (Hashtable)typeof(ComUtils).GetField("logFlags", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Switches on tracing for the IPMSJobQueueNotify interface, so the trace text can show
            // the call.
            logFlags["IPMSJobQueueNotify"] = true;
            try
            {
                using (TraceCapture trace = new TraceCapture())
                {
                    adapter.AdoptedJobAddedEvent(queue, notAJob);
                    // Exactly one match of the call trace is required for the failing
                    // notification.
                    Assert.Single(Regex.Matches(trace.Text, "was called : JobQueueNotifyAdapter.JobQueueJobAdded"));
                }
            }
            finally
            {
                // Removing the flag in finally keeps tracing off for the tests that run after this
                // one, because the Hashtable is static and shared by them all.
                logFlags.Remove("IPMSJobQueueNotify");
            }
        }

        [Fact]
        public void JobSchedulerEventsReachCom()
        {
            // Registered in this test only; the constructor does not create a scheduler.
            PureJobScheduler scheduler = Named(new PureJobScheduler(), "scheduler");
            JobSchedulerNotifyAdapter adapter = new JobSchedulerNotifyAdapter();
            adapter.JobSchedulerChangedDelegate = (ref Guid iid, IntPtr s, int disabled) => See(Name(iid, s), disabled);

            // As with the queue status, true and false reach COM as 1 and 0.
            adapter.AdoptedEvent(scheduler, true);
            adapter.AdoptedEvent(scheduler, false);

            AssertSeen("IPMSJobScheduler:scheduler 1", "IPMSJobScheduler:scheduler 0");
        }

        [Fact]
        public void UserProgressReachesComAsJobOrElseAsPerformer()
        {
            UserProgressNotifyAdapter adapter = new UserProgressNotifyAdapter();
            adapter.UserProgressDelegate = (ref Guid iid, IntPtr source, float progress) => See(Name(iid, source), progress);

            // innerDelegate is called directly with two kinds of source. The expected lines show
            // that the IID follows the source: IPMSJob for the job and IPMSPerformer for the
            // performer.
            adapter.innerDelegate(job, 0.5f);
            adapter.innerDelegate(performer, 0.75f);

            AssertSeen("IPMSJob:job 0.5", "IPMSPerformer:performer 0.75");
        }

        [Fact]
        public void PerformerEventsReachCom()
        {
            PerformerNotifyAdapter adapter = new PerformerNotifyAdapter();
            adapter.ValueChangedDelegate = (ref Guid iid, IntPtr p, int status, int hanging) => See(Name(iid, p), status, hanging);

            // Status 2 with hanging true gives "2 1", and status 4 with hanging false gives "4 0";
            // the casts are plain numbers and no named members of PerformerStatus.
            adapter.AdoptedEvent(performer, (PerformerStatus)2, true);
            adapter.AdoptedEvent(performer, (PerformerStatus)4, false);

            AssertSeen("IPMSPerformer:performer 2 1", "IPMSPerformer:performer 4 0");
        }

        [Fact]
        public void PerformerProgressReachesCom()
        {
            PerformerProgressNotifyAdapter adapter = new PerformerProgressNotifyAdapter();
            adapter.ValueChangedDelegate = (ref Guid iid1, IntPtr p, int progress, int completion, ref Guid iid2, IntPtr d) =>
                See(Name(iid1, p), progress, completion, Name(iid2, d));

            // The delegate gets two IID and pointer pairs, the performer's and then the data
            // object's, with progress 30 and completion 90 between them.
            adapter.AdoptedEvent(performer, 30, 90, dataObject);

            AssertSeen("IPMSPerformer:performer 30 90 IPMSDataObject:dataObject");
        }

        [Fact]
        public void ServiceStatusReachesCom()
        {
            PureServiceStatus service = Named(new PureServiceStatus(), "service");
            ServiceStatusNotifyAdapter adapter = new ServiceStatusNotifyAdapter();
            adapter.ServiceStatusChangedDelegate = (ref Guid iid, IntPtr s, int status) => See(Name(iid, s), status);

            // The status number 7 is passed through unchanged.
            adapter.AdoptedEvent(service, 7);

            AssertSeen("IPMSServiceStatus:service 7");
        }

        [Fact]
        public void ParameterFunctionProxyEventsReachCom()
        {
            ParameterFunctionProxyNotifyAdapter adapter = new ParameterFunctionProxyNotifyAdapter();
            // This delegate gets only a pointer, so the test gives the IID for the name lookup
            // itself.
            adapter.ValueChangedProxyDelegate = d => See(Name(ComUtils.IPMSDataObjectGuid, d));

            adapter.AdoptedProxyChangedEvent(result);

            AssertSeen("IPMSDataObject:result");
        }

        [Fact]
        public void TaskControlEventsReachCom()
        {
            TaskControlNotifyAdapter adapter = new TaskControlNotifyAdapter();
            adapter.TaskValidatedDelegate = (ref Guid iid1, IntPtr t, ref Guid iid2, IntPtr r) => See("validated", Name(iid1, t), Name(iid2, r));
            adapter.TaskExecutedDelegate = (ref Guid iid1, IntPtr t, ref Guid iid2, IntPtr r) => See("executed", Name(iid1, t), Name(iid2, r));
            adapter.TaskStoppedDelegate = (ref Guid iid, IntPtr r) => See("stopped", Name(iid, r));
            adapter.TaskSuspendedDelegate = (ref Guid iid, IntPtr r) => See("suspended", Name(iid, r));
            adapter.TaskResumedDelegate = (ref Guid iid, IntPtr r) => See("resumed", Name(iid, r));

            // Validated and executed pass two objects, dataObject first and result second;
            // stopped, suspended and resumed pass only result.
            adapter.AdoptedValidatedEvent(dataObject, result);
            adapter.AdoptedExecutedEvent(dataObject, result);
            adapter.AdoptedStoppedEvent(result);
            adapter.AdoptedSuspendedEvent(result);
            adapter.AdoptedResumedEvent(result);

            AssertSeen("validated IPMSDataObject:dataObject IPMSDataObject:result", "executed IPMSDataObject:dataObject IPMSDataObject:result",
                "stopped IPMSDataObject:result", "suspended IPMSDataObject:result", "resumed IPMSDataObject:result");
        }

        /// <summary>
        /// Builds an attribute handler that records the event kind, the object, the tag and the
        /// value. The plain and the transient attribute tests both use it.
        /// </summary>
        private COMDataAttributeEventHandler SeeAttribute(string what)
        {
            return (ref Guid iid1, IntPtr o, int tag, ref Guid iid2, IntPtr v) => See(what, Name(iid1, o), tag, Name(iid2, v));
        }

        [Fact]
        public void AttributeEventsReachCom()
        {
            PureValue value = Named(new PureValue(), "value");
            DataAttributeNotifyAdapter adapter = new DataAttributeNotifyAdapter();
            adapter.DataAttributeAddedDelegate = SeeAttribute("added");
            adapter.DataAttributeChangedDelegate = SeeAttribute("changed");
            adapter.DataAttributeRemovedDelegate = SeeAttribute("removed");

            // Each event passes one tag and one value. The expected lines show one delegate call
            // per event, with the uint tag arriving as an int and the value as an
            // IPMSDataAttributeValue pointer.
            adapter.AdoptedDataAttributeAddedEvent(dataObject, new uint[] { 11 }, new IDataAttributeValue[] { value });
            adapter.AdoptedDataAttributeChangedEvent(dataObject, new uint[] { 12 }, new IDataAttributeValue[] { value });
            adapter.AdoptedDataAttributeRemovedEvent(dataObject, new uint[] { 13 }, new IDataAttributeValue[] { value });

            AssertSeen("added IPMSDataObject:dataObject 11 IPMSDataAttributeValue:value", "changed IPMSDataObject:dataObject 12 IPMSDataAttributeValue:value",
                "removed IPMSDataObject:dataObject 13 IPMSDataAttributeValue:value");
        }

        [Fact]
        public void TransientAttributeEventsReachCom()
        {
            PureValue value = Named(new PureValue(), "value");
            DataAttributeTransientNotifyAdapter adapter = new DataAttributeTransientNotifyAdapter();
            // Each lambda builds a SeeAttribute handler and passes its arguments on, with the
            // Guids by ref, so the recorded lines have the same form as in the plain attribute
            // test.
            adapter.DataAttributeTransientAddedDelegate = (ref Guid a, IntPtr b, int c, ref Guid d, IntPtr e) => SeeAttribute("added")(ref a, b, c, ref d, e);
            adapter.DataAttributeTransientChangedDelegate = (ref Guid a, IntPtr b, int c, ref Guid d, IntPtr e) => SeeAttribute("changed")(ref a, b, c, ref d, e);
            adapter.DataAttributeTransientRemovedDelegate = (ref Guid a, IntPtr b, int c, ref Guid d, IntPtr e) => SeeAttribute("removed")(ref a, b, c, ref d, e);

            adapter.AdoptedDataAttributeTransientAddedEvent(dataObject, new uint[] { 21 }, new IDataAttributeValue[] { value });
            adapter.AdoptedDataAttributeTransientChangedEvent(dataObject, new uint[] { 22 }, new IDataAttributeValue[] { value });
            adapter.AdoptedDataAttributeTransientRemovedEvent(dataObject, new uint[] { 23 }, new IDataAttributeValue[] { value });

            AssertSeen("added IPMSDataObject:dataObject 21 IPMSDataAttributeValue:value", "changed IPMSDataObject:dataObject 22 IPMSDataAttributeValue:value",
                "removed IPMSDataObject:dataObject 23 IPMSDataAttributeValue:value");
        }

        // The nested-object adapters read the inner object at innerObjects[0][1].
        private IDataObject[][] Inner()
        {
            // The first entry is an unregistered PureDataObject. If an adapter read index 0
            // instead of 1, the name lookup would throw and the expected line would be missing.
            return new[] { new IDataObject[] { new PureDataObject(), result } };
        }

        [Fact]
        public void NestedObjectEventsReachCom()
        {
            NestedDataObjectNotifyAdapter adapter = new NestedDataObjectNotifyAdapter();
            adapter.NestedDataObjectAddedDelegate = (ref Guid a, IntPtr o, int tag, ref Guid b, IntPtr i) => See("added", Name(a, o), tag, Name(b, i));
            adapter.NestedDataObjectChangedDelegate = (ref Guid a, IntPtr o, int tag, ref Guid b, IntPtr i) => See("changed", Name(a, o), tag, Name(b, i));
            adapter.NestedDataObjectRemovedDelegate = (ref Guid a, IntPtr o, int tag, ref Guid b, IntPtr i) => See("removed", Name(a, o), tag, Name(b, i));

            // Tags 31 to 33 tell the three calls apart; each is expected with dataObject as the
            // outer object and result as the inner one.
            adapter.AdoptedNestedDataObjectAddedEvent(dataObject, new uint[] { 31 }, Inner());
            adapter.AdoptedNestedDataObjectChangedEvent(dataObject, new uint[] { 32 }, Inner());
            adapter.AdoptedNestedDataObjectRemovedEvent(dataObject, new uint[] { 33 }, Inner());

            AssertSeen("added IPMSDataObject:dataObject 31 IPMSDataObject:result", "changed IPMSDataObject:dataObject 32 IPMSDataObject:result",
                "removed IPMSDataObject:dataObject 33 IPMSDataObject:result");
        }

        [Fact]
        public void TransientNestedObjectEventsReachCom()
        {
            NestedDataObjectTransientNotifyAdapter adapter = new NestedDataObjectTransientNotifyAdapter();
            adapter.NestedDataObjectTransientAddedDelegate = (ref Guid a, IntPtr o, int tag, ref Guid b, IntPtr i) => See("added", Name(a, o), tag, Name(b, i));
            adapter.NestedDataObjectTransientChangedDelegate = (ref Guid a, IntPtr o, int tag, ref Guid b, IntPtr i) => See("changed", Name(a, o), tag, Name(b, i));
            adapter.NestedDataObjectTransientRemovedDelegate = (ref Guid a, IntPtr o, int tag, ref Guid b, IntPtr i) => See("removed", Name(a, o), tag, Name(b, i));

            // Same checks as the nested object test, but on the transient adapter, with tags 41 to
            // 43.
            adapter.AdoptedNestedDataObjectTransientAddedEvent(dataObject, new uint[] { 41 }, Inner());
            adapter.AdoptedNestedDataObjectTransientChangedEvent(dataObject, new uint[] { 42 }, Inner());
            adapter.AdoptedNestedDataObjectTransientRemovedEvent(dataObject, new uint[] { 43 }, Inner());

            AssertSeen("added IPMSDataObject:dataObject 41 IPMSDataObject:result", "changed IPMSDataObject:dataObject 42 IPMSDataObject:result",
                "removed IPMSDataObject:dataObject 43 IPMSDataObject:result");
        }

        // The component control adapters notify the component control listeners: a round trip through COM.
        [Fact]
        public void ComponentControlEventsReachTheComponentControlListener()
        {
            // The listener's own delegates get objects that are looked up directly in names,
            // without Name. Each one must therefore come back as an object that names maps to the
            // name of the object given to the adapter.
            ComponentControlComToDotnetListener listener = new ComponentControlComToDotnetListener(new object(), ref ComUtils.IPMSComponentControlNotifyGuid);
            listener.ComponentControlInitializedEventDelegate = d => See("initialized", names[d]);
            listener.ComponentControlActivatedEventDelegate = d => See("activated", names[d]);
            listener.ComponentControlDeactivatedEventDelegate = d => See("deactivated", names[d]);
            listener.ComponentControlShutdownCompletedEventDelegate = d => See("shutdown", names[d]);
            ComponentControlNotifyAdapter adapter = new ComponentControlNotifyAdapter();
            // The adapter's COM-side delegates are the listener's methods, so each adopted event
            // goes through the adapter and then into the listener.
            adapter.ValueChangedInitializedDelegate = listener.initialized;
            adapter.ValueChangedActivatedDelegate = listener.activated;
            adapter.ValueChangedDeactivatedDelegate = listener.deactivated;
            adapter.ValueChangedShutdownCompletedDelegate = listener.shutdownCompleted;

            adapter.AdoptedInitializedEvent(result);
            adapter.AdoptedActivatedEvent(result);
            // dataObject is used here in place of result, so a listener that returned a fixed
            // object would fail the test.
            adapter.AdoptedDeactivatedEvent(dataObject);
            adapter.AdoptedShutdownCompletedEvent(result);

            AssertSeen("initialized result", "activated result", "deactivated dataObject", "shutdown result");
        }

        [Fact]
        public void ComponentExitsReachTheComponentControlExListener()
        {
            // The Ex listener is built like the plain one, with its own notify IID passed by ref.
            ComponentControlExComToDotnetListener listener = new ComponentControlExComToDotnetListener(new object(), ref ComUtils.IPMSComponentControlNotifyExGuid);
            listener.ComponentControlComponentExitedEventDelegate = d => See("exited", names[d]);
            ComponentControlExNotifyAdapter adapter = new ComponentControlExNotifyAdapter();
            adapter.ValueChangedExitedDelegate = listener.componentExited;

            adapter.AdoptedExitedEvent(result);

            AssertSeen("exited result");
        }

        // Adapters that call each COM delegate on its own drop the ones that fail and still call the others.
        [Fact]
        public void FailingComDelegatesAreDroppedAndTheOthersStillCalled()
        {
            // Records "failing" and then throws a COMException, so the log shows each time a
            // failing delegate was still called.
            Action fail = () => { See("failing"); throw new COMException("listener gone", unchecked((int)0x800706BA)); };

            JobNotifyAdapter jobAdapter = new JobNotifyAdapter();
            // += builds a multicast delegate with the failing handler first and the recording
            // handler second; the same is done for each of the eight adapters.
            jobAdapter.ValueChangedDelegate += (ref Guid a, IntPtr b, int c, int d, int e) => fail();
            jobAdapter.ValueChangedDelegate += (ref Guid a, IntPtr b, int c, int d, int e) => See("job");
            JobQueueNotifyAdapter queueAdapter = new JobQueueNotifyAdapter();
            queueAdapter.JobQueueJobAddedDelegate += (ref Guid a, IntPtr b, ref Guid c, IntPtr d) => fail();
            queueAdapter.JobQueueJobAddedDelegate += (ref Guid a, IntPtr b, ref Guid c, IntPtr d) => See("added");
            queueAdapter.JobQueueJobRemovedDelegate += (ref Guid a, IntPtr b, ref Guid c, IntPtr d) => fail();
            queueAdapter.JobQueueJobRemovedDelegate += (ref Guid a, IntPtr b, ref Guid c, IntPtr d) => See("removed");
            JobQueueEligibleJobNotifyAdapter eligibleAdapter = new JobQueueEligibleJobNotifyAdapter();
            eligibleAdapter.EligibleJobDelegate += (ref Guid a, IntPtr b, ref Guid c, IntPtr d) => fail();
            eligibleAdapter.EligibleJobDelegate += (ref Guid a, IntPtr b, ref Guid c, IntPtr d) => See("eligible");
            ComponentControlExNotifyAdapter exitAdapter = new ComponentControlExNotifyAdapter();
            exitAdapter.ValueChangedExitedDelegate += (ref Guid a, IntPtr b) => fail();
            exitAdapter.ValueChangedExitedDelegate += (ref Guid a, IntPtr b) => See("exited");
            DataRepositoryNotifyAdapter repositoryAdapter = new DataRepositoryNotifyAdapter();
            repositoryAdapter.DataCreatedDelegate += (n, list) => fail();
            repositoryAdapter.DataCreatedDelegate += (n, list) => See("created");
            ComponentControlNotifyAdapter controlAdapter = new ComponentControlNotifyAdapter();
            controlAdapter.ValueChangedActivatedDelegate += (ref Guid a, IntPtr b) => fail();
            controlAdapter.ValueChangedActivatedDelegate += (ref Guid a, IntPtr b) => See("activated");
            DataChildrenNotifyAdapter childrenAdapter = new DataChildrenNotifyAdapter();
            childrenAdapter.DataChildrenCreatedDelegate += (parent, n, list) => fail();
            childrenAdapter.DataChildrenCreatedDelegate += (parent, n, list) => See("children");
            // Raises one event on each of the eight adapters, in a fixed order.
            Action notifyAll = () =>
            {
                // The literal 0 converts to JobStatus implicitly, as C# allows for the constant
                // zero and any enum.
                jobAdapter.AdoptedEvent(job, 0, 1, 2);
                queueAdapter.AdoptedJobAddedEvent(queue, job);
                queueAdapter.AdoptedJobRemovedEvent(queue, job);
                eligibleAdapter.AoptedEvent(queue, job);
                exitAdapter.AdoptedExitedEvent(result);
                repositoryAdapter.AdoptedDataCreatedEvent(new[] { "a" });
                controlAdapter.AdoptedActivatedEvent(result);
                childrenAdapter.AdoptedDataChildrenCreatedEvent("p", new[] { "a" });
            };

            // First round: each adapter calls its failing delegate and then the good one, which
            // gives 8 × 2 = 16 lines. Second round: the failing delegates are expected to be gone,
            // which gives 8 lines and 24 in all.
            notifyAll();
            notifyAll();

            AssertSeen("failing", "job", "failing", "added", "failing", "removed", "failing", "eligible", "failing", "exited", "failing", "created",
                "failing", "activated", "failing", "children",
                "job", "added", "removed", "eligible", "exited", "created", "activated", "children");
        }
    }
}
