/*
 * Checks that each COM-to-.NET notification listener turns calls on its COM sink interface into
 * calls of the .NET delegates set on it. The constructor creates fresh stubs for each test. A test
 * builds a listener on one stub and one notify IID, sets its delegates, fires the sink methods
 * through the stub with raw interface pointers from Ptr, and compares the ordered strings the
 * delegates record through See. Name maps any wrapper a delegate receives back to the stub behind
 * it, so each recorded line shows which object arrived. The last tests cover unadvising, the
 * COMException raised for a wrong IID, and errors thrown by subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ComStubs;
using Xunit;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework.NotificationListeners;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.FSF;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Performer;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Scheduler;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Service;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Services.ComponentControl;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller;

namespace Com2Dotnet.Tests
{
    /// <summary>
    /// Empty implementations: the tests pass them to the listeners' Set methods only to check, by
    /// reference, that the same instance reaches the delegate.
    /// </summary>
    public class PureSurveyEx : ISurveyEx { }
    public class PureParameterFunction : IParameterFunction { }
    public class PureConfigureFunction : IConfigureFunction { }
    public class PureFSPController : IFSPController { }

    // COM notifications reach .NET delegates through real connection points.
    public class ListenerTests : IDisposable
    {
        /// <summary>
        /// The HRESULT E_FAIL as a signed int, the form in which COMException.ErrorCode reports it.
        /// </summary>
        private const int E_FAIL = -2147467259;

        /// <summary>
        /// Every delegate call appends one line here in call order, so AssertSeen checks both the
        /// content and the order of the notifications.
        /// </summary>
        private readonly List<string> seen = new List<string>();
        /// <summary>
        /// Keys are the stubs themselves; Name looks up whatever Com.ComBehind returns for a
        /// wrapper a delegate received.
        /// </summary>
        private readonly Dictionary<object, string> names = new Dictionary<object, string>();
        /// <summary>
        /// Every interface pointer handed out during a test, kept so that Dispose can release each
        /// one once the test ends.
        /// </summary>
        private readonly List<InterfacePointer> pointers = new List<InterfacePointer>();

        private readonly JobStub job;
        private readonly JobQueueStub queue;
        private readonly PerformerStub performer;
        private readonly DataObjectStub dataObject;
        private readonly DataObjectStub result;

        /// <summary>
        /// xUnit builds a new instance for each test, so stubs, records, names and pointers never
        /// carry over from one test to another.
        /// </summary>
        public ListenerTests()
        {
            // Each stub is built with the notify IIDs that the listener tests later ask for on it.
            job = Named(new JobStub(ComUtils.IPMSJobNotifyGuid, ComUtils.IPMSUserProgressNotifyGuid), "job");
            queue = Named(new JobQueueStub(ComUtils.IPMSJobQueueNotifyGuid, ComUtils.IPMSJobQueueEligibleJobNotifyGuid), "queue");
            performer = Named(new PerformerStub(ComUtils.IPMSPerformerNotifyGuid, ComUtils.IPMSPerformerProgressNotifyGuid), "performer");
            dataObject = Named(new DataObjectStub(ComUtils.IPMSDataObjectNotifyGuid, ComUtils.IPMSDataAttributeNotifyGuid,
                ComUtils.IPMSDataAttributeTransientNotifyGuid, ComUtils.IPMSNestedDataObjectNotifyGuid,
                ComUtils.IPMSNestedDataObjectTransientNotifyGuid), "dataObject");
            // Built without any notify IIDs: result is only ever passed as an argument inside
            // notifications, never listened to.
            result = Named(new DataObjectStub(), "result");
        }

        /// <summary>
        /// xUnit calls Dispose after every test, releasing all pointers that Ptr created during it.
        /// </summary>
        public void Dispose()
        {
            pointers.ForEach(pointer => pointer.Dispose());
        }

        private T Named<T>(T component, string name)
        {
            // Indexer assignment overwrites, so naming the same object twice keeps the last name.
            names[component] = name;
            return component;
        }

        private string Name(object wrapper)
        {
            // Throws KeyNotFoundException, failing the test, when the object behind the wrapper
            // was never named.
            return names[Com.ComBehind(wrapper)];
        }

        private void See(params object[] parts)
        {
            // Values are joined with single spaces in their default string form, so See("status",
            // "queue", true) records "status queue True".
            seen.Add(string.Join(" ", parts));
        }

        private IntPtr Ptr(object component, Guid iid)
        {
            // The raw pointer is used only while its InterfacePointer is alive, and Dispose
            // releases that after the test.
            InterfacePointer pointer = new InterfacePointer(component, iid);
            pointers.Add(pointer);
            return pointer.Pointer;
        }

        private void AssertSeen(params string[] expected)
        {
            Assert.Equal(expected, seen);
        }

        /// <summary>
        /// A listener with no delegates set must report that it can unadvise; once setDelegates
        /// assigns them, it must report that it cannot. Each test below runs this check before
        /// firing.
        /// </summary>
        private static void AssertDelegatesDecideUnadvise(ConnectionPointSinkSubscriber listener, Action setDelegates)
        {
            Assert.True(listener.CanUnadvise());
            setDelegates();
            Assert.False(listener.CanUnadvise());
        }

        [Fact]
        public void JobChangesReachTheJobDelegate()
        {
            JobComToDotnetListener listener = new JobComToDotnetListener(job, ref ComUtils.IPMSJobNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.JobEventDelegate = (j, status, progress, completion) => See("changed", Name(j), (int)status, progress, completion));

            // The listener is never advised explicitly, so for this record to appear its
            // constructor must have joined the job's sinks. Status 3 reaches the delegate as an
            // enum and is cast back to 3 for the record.
            job.Fire<IPMSJobNotify>(sink => sink.onJobChanged(ref ComUtils.IPMSJobGuid, Ptr(job, ComUtils.IPMSJobGuid), 3, 40, 100));

            AssertSeen("changed job 3 40 100");
        }

        [Fact]
        public void JobQueueChangesReachTheirDelegates()
        {
            JobQueueComToDotnetListener listener = new JobQueueComToDotnetListener(queue, ref ComUtils.IPMSJobQueueNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.JobQueueStatusEventDelegate = (q, disabled) => See("status", Name(q), disabled);
                listener.JobQueueAddedEventDelegate = (q, j) => See("added", Name(q), Name(j));
                listener.JobQueueRemovedEventDelegate = (q, j) => See("removed", Name(q), Name(j));
            });

            queue.Fire<IPMSJobQueueNotify>(sink =>
            {
                // The integers 1 and 0 reach the delegate as true and false, recorded as True and
                // False at either end of the sequence.
                sink.onJobQueueStatusChanged(ref ComUtils.IPMSJobQueueGuid, Ptr(queue, ComUtils.IPMSJobQueueGuid), 1);
                // Each pointer comes with its IID by ref; the listener wraps the pointer, and Name
                // resolves it back to queue or job.
                sink.onJobQueueJobAdded(ref ComUtils.IPMSJobQueueGuid, Ptr(queue, ComUtils.IPMSJobQueueGuid), ref ComUtils.IPMSJobGuid, Ptr(job, ComUtils.IPMSJobGuid));
                sink.onJobQueueJobRemoved(ref ComUtils.IPMSJobQueueGuid, Ptr(queue, ComUtils.IPMSJobQueueGuid), ref ComUtils.IPMSJobGuid, Ptr(job, ComUtils.IPMSJobGuid));
                sink.onJobQueueStatusChanged(ref ComUtils.IPMSJobQueueGuid, Ptr(queue, ComUtils.IPMSJobQueueGuid), 0);
            });

            AssertSeen("status queue True", "added queue job", "removed queue job", "status queue False");
        }

        [Fact]
        public void EligibleJobsReachTheirDelegate()
        {
            JobQueueEligibleJobComToDotnetListener listener = new JobQueueEligibleJobComToDotnetListener(queue, ref ComUtils.IPMSJobQueueEligibleJobNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.JobQueueEligibleJobEventDelegate = (q, j) => See("eligible", Name(q), Name(j)));

            queue.Fire<IPMSJobQueueEligibleJobNotify>(sink => sink.onJobQueueEligibleJobAvailable(
                ref ComUtils.IPMSJobQueueGuid, Ptr(queue, ComUtils.IPMSJobQueueGuid), ref ComUtils.IPMSJobGuid, Ptr(job, ComUtils.IPMSJobGuid)));

            AssertSeen("eligible queue job");
        }

        [Fact]
        public void JobSchedulerChangesReachTheirDelegate()
        {
            // Named here rather than in the constructor because only this test fires scheduler
            // notifications.
            JobSchedulerStub scheduler = Named(new JobSchedulerStub(ComUtils.IPMSJobSchedulerNotifyGuid), "scheduler");
            JobSchedulerComToDotnetListener listener = new JobSchedulerComToDotnetListener(scheduler, ref ComUtils.IPMSJobSchedulerNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.JobSchedulerEventDelegate = (s, disabled) => See("scheduler", Name(s), disabled));

            scheduler.Fire<IPMSJobSchedulerNotify>(sink =>
            {
                sink.onJobSchedulerChanged(ref ComUtils.IPMSJobSchedulerGuid, Ptr(scheduler, ComUtils.IPMSJobSchedulerGuid), 1);
                sink.onJobSchedulerChanged(ref ComUtils.IPMSJobSchedulerGuid, Ptr(scheduler, ComUtils.IPMSJobSchedulerGuid), 0);
            });

            AssertSeen("scheduler scheduler True", "scheduler scheduler False");
        }

        [Fact]
        public void PerformerChangesReachTheirDelegate()
        {
            // Some listener constructors take the notify IID by ref and others by value; both
            // expect the same IID the stub was built with.
            PerformerComToDotnetListener listener = new PerformerComToDotnetListener(performer, ComUtils.IPMSPerformerNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.PerformerEventDelegate = (p, status, hanging) => See("performer", Name(p), (int)status, hanging));

            performer.Fire<IPMSPerformerNotify>(sink =>
            {
                // The second integer becomes the hanging flag, so 1 records True and 0 records
                // False, while the status enum is recorded as its number.
                sink.onPerformerChanged(ref ComUtils.IPMSPerformerGuid, Ptr(performer, ComUtils.IPMSPerformerGuid), 2, 1);
                sink.onPerformerChanged(ref ComUtils.IPMSPerformerGuid, Ptr(performer, ComUtils.IPMSPerformerGuid), 5, 0);
            });

            AssertSeen("performer performer 2 True", "performer performer 5 False");
        }

        [Fact]
        public void PerformerProgressReachesItsDelegate()
        {
            PerformerProgressComToDotnetListener listener = new PerformerProgressComToDotnetListener(performer, ComUtils.IPMSPerformerProgressNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.ProgressEventDelegate = (p, progress, completion, d) => See("progress", Name(p), progress, completion, Name(d)));

            // Besides the performer, the call carries the data object's IID and pointer, which the
            // delegate receives wrapped and Name resolves to dataObject.
            performer.Fire<IPMSPerformerProgressNotify>(sink => sink.onPerformerProgressChanged(ref ComUtils.IPMSPerformerGuid,
                Ptr(performer, ComUtils.IPMSPerformerGuid), 30, 90, ref ComUtils.IPMSDataObjectGuid, Ptr(dataObject, ComUtils.IPMSDataObjectGuid)));

            AssertSeen("progress performer 30 90 dataObject");
        }

        [Fact]
        public void ServiceStatusChangesReachTheirDelegate()
        {
            ServiceStatusStub service = Named(new ServiceStatusStub(ComUtils.IPMSServiceStatusNotifyGuid), "service");
            ServiceStatusComToDotnetListener listener = new ServiceStatusComToDotnetListener(service, ComUtils.IPMSServiceStatusNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.ServiceStatusEventDelegate = (s, status) => See("service", Name(s), status));

            service.Fire<IPMSServiceStatusNotify>(sink => sink.onServiceStatusChanged(ref ComUtils.IPMSServiceStatusGuid, Ptr(service, ComUtils.IPMSServiceStatusGuid), 7));

            AssertSeen("service service 7");
        }

        [Fact]
        public void UserProgressReachesItsDelegateWithTheDerivedSource()
        {
            // Listens on the job stub, which was built with the user-progress IID as well as the
            // job notify IID.
            UserProgressComToDotnetListener listener = new UserProgressComToDotnetListener(job, ComUtils.IPMSUserProgressNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.UserProgressEventDelegate = (source, progress) => See("user", Name(source), source.GetType().Name, progress));

            // 0.25 is exactly representable as a float, so it prints as 0.25 in the record.
            job.Fire<IPMSUserProgressNotify>(sink => sink.onUserProgress(ref ComUtils.IPMSJobGuid, Ptr(job, ComUtils.IPMSJobGuid), 0.25f));

            // The source reaches the delegate as a JobWrapper built from the job pointer, yet Name
            // still resolves it to job through ComBehind.
            AssertSeen("user job JobWrapper 0.25");
        }

        [Fact]
        public void DataObjectChangesReachTheirDelegates()
        {
            DataObjectComToDotnetListener listener = new DataObjectComToDotnetListener(dataObject, ComUtils.IPMSDataObjectNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.DataObjectUpdatedEventDelegate = roid => See("updated", roid);
                listener.DataObjectDeletedEventDelegate = roid => See("deleted", roid);
            });

            dataObject.Fire<IPMSDataObjectNotify>(sink =>
            {
                // Data-object notifications carry only a string identifier, which reaches the
                // delegate unchanged.
                sink.onDataUpdated("roid-1");
                sink.onDataDeleted("roid-2");
            });

            AssertSeen("updated roid-1", "deleted roid-2");
        }

        [Fact]
        public void RepositoryChangesReachTheirDelegates()
        {
            // Left unnamed because repository notifications carry only counts and strings, never
            // object pointers.
            ComponentStub repository = new ComponentStub(ComUtils.IPMSDataRepositoryNotifyGuid);
            DataRepositoryComToDotnetListener listener = new DataRepositoryComToDotnetListener(repository, ComUtils.IPMSDataRepositoryNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.DataRepositoryDataCreatedEventDelegate = list => See("created", string.Join(",", list));
                listener.DataRepositoryDataUpdatedEventDelegate = list => See("updated", string.Join(",", list));
                listener.DataRepositoryDataDeletedEventDelegate = list => See("deleted", string.Join(",", list));
            });

            repository.Fire<IPMSDataRepositoryNotify>(sink =>
            {
                // Each call gives a count and an array, and the record joins the array items with
                // commas: count 2 with a and b gives "created a,b".
                sink.onDataCreated(2, new[] { "a", "b" });
                sink.onDataUpdated(1, new[] { "c" });
                sink.onDataDeleted(1, new[] { "d" });
            });

            AssertSeen("created a,b", "updated c", "deleted d");
        }

        [Fact]
        public void ChildrenChangesReachTheirDelegates()
        {
            ComponentStub repository = new ComponentStub(ComUtils.IPMSDataChildrenNotifyGuid);
            // Built on a component stub that was created with only the children notify IID.
            DataChildrenComToDotnetListener listener = new DataChildrenComToDotnetListener(repository, ComUtils.IPMSDataChildrenNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.DataChildrenCreatedEventDelegate = (parent, list) => See("created", parent, string.Join(",", list));
                listener.DataChildrenUpdatedEventDelegate = (parent, list) => See("updated", parent, string.Join(",", list));
                listener.DataChildrenDeletedEventDelegate = (parent, list) => See("deleted", parent, string.Join(",", list));
            });

            repository.Fire<IPMSDataChildrenNotify>(sink =>
            {
                // The parent identifier comes first; the third call uses another parent to show
                // that each call passes its own parent through.
                sink.onDataChildrenCreated("p", 2, new[] { "a", "b" });
                sink.onDataChildrenUpdated("p", 1, new[] { "c" });
                sink.onDataChildrenDeleted("q", 1, new[] { "d" });
            });

            AssertSeen("created p a,b", "updated p c", "deleted q d");
        }

        /// <summary>
        /// Adapts a sink method whose Guid parameters are ref into a plain five-argument Action.
        /// Each caller's lambda receives copies and passes them on by ref, so one helper fires
        /// added, changed and removed with dataObject as the source and value as the attribute.
        /// </summary>
        private void FireAttribute(Action<Guid, IntPtr, int, Guid, IntPtr> notify, LongValueStub value, int tag)
        {
            notify(ComUtils.IPMSDataObjectGuid, Ptr(dataObject, ComUtils.IPMSDataObjectGuid), tag,
                ComUtils.IPMSDataAttributeValueGuid, Ptr(value, ComUtils.IPMSDataAttributeValueGuid));
        }

        private void SeeAttribute(string what, IDataObject outer, uint[] tags, IDataAttributeValue[] values)
        {
            // Records the tags and value names joined by commas, plus the runtime type name of the
            // first value. Indexing values[0] needs at least one value, and each notification here
            // yields exactly one.
            See(what, Name(outer), string.Join(",", tags), string.Join(",", values.Select(Name)), values[0].GetType().Name);
        }

        [Fact]
        public void AttributeChangesReachTheirDelegates()
        {
            // Named so that Name can map the wrapped attribute value back to this stub.
            LongValueStub value = Named(new LongValueStub(), "value");
            DataAttributeComToDotnetListener listener = new DataAttributeComToDotnetListener(dataObject, ComUtils.IPMSDataAttributeNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.DataAttributeCreatedEventDelegate = (o, tags, values) => SeeAttribute("created", o, tags, values);
                listener.DataAttributeChangedEventDelegate = (o, tags, values) => SeeAttribute("changed", o, tags, values);
                listener.DataAttributeRemovedEventDelegate = (o, tags, values) => SeeAttribute("removed", o, tags, values);
            });

            dataObject.Fire<IPMSDataAttributeNotify>(sink =>
            {
                // Tags 11, 12 and 13 mark which of the three calls produced each record.
                FireAttribute((a, b, c, d, e) => sink.onDataAttributeAdded(ref a, b, c, ref d, e), value, 11);
                FireAttribute((a, b, c, d, e) => sink.onDataAttributeChanged(ref a, b, c, ref d, e), value, 12);
                FireAttribute((a, b, c, d, e) => sink.onDataAttributeRemoved(ref a, b, c, ref d, e), value, 13);
            });

            // Each notification arrives as one tag and one value, and the value reaches the
            // delegate as a DataAttributeValueWrapper around the LongValueStub.
            AssertSeen("created dataObject 11 value DataAttributeValueWrapper", "changed dataObject 12 value DataAttributeValueWrapper",
                "removed dataObject 13 value DataAttributeValueWrapper");
        }

        [Fact]
        public void TransientAttributeChangesReachTheirDelegates()
        {
            LongValueStub value = Named(new LongValueStub(), "value");
            // Same checks as the attribute test, but through the transient IID and delegates; tags
            // 21 to 23 keep these records distinct from that test's.
            DataAttributeTransientComToDotnetListener listener = new DataAttributeTransientComToDotnetListener(dataObject, ComUtils.IPMSDataAttributeTransientNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.DataAttributeTransientCreatedEventDelegate = (o, tags, values) => SeeAttribute("created", o, tags, values);
                listener.DataAttributeTransientChangedEventDelegate = (o, tags, values) => SeeAttribute("changed", o, tags, values);
                listener.DataAttributeTransientRemovedEventDelegate = (o, tags, values) => SeeAttribute("removed", o, tags, values);
            });

            dataObject.Fire<IPMSDataAttributeTransientNotify>(sink =>
            {
                FireAttribute((a, b, c, d, e) => sink.onDataAttributeTransientAdded(ref a, b, c, ref d, e), value, 21);
                FireAttribute((a, b, c, d, e) => sink.onDataAttributeTransientChanged(ref a, b, c, ref d, e), value, 22);
                FireAttribute((a, b, c, d, e) => sink.onDataAttributeTransientRemoved(ref a, b, c, ref d, e), value, 23);
            });

            AssertSeen("created dataObject 21 value DataAttributeValueWrapper", "changed dataObject 22 value DataAttributeValueWrapper",
                "removed dataObject 23 value DataAttributeValueWrapper");
        }

        /// <summary>
        /// Same adapter shape as FireAttribute, but the second object is result passed with the
        /// data-object IID, so the nested object is itself a data object.
        /// </summary>
        private void FireNested(Action<Guid, IntPtr, int, Guid, IntPtr> notify, int tag)
        {
            notify(ComUtils.IPMSDataObjectGuid, Ptr(dataObject, ComUtils.IPMSDataObjectGuid), tag,
                ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
        }

        private void SeeNested(string what, IDataObject outer, uint[] tags, IDataObject[][] inner)
        {
            // Records the outer array length, the first inner array length and the first nested
            // object's name; a single notification gives 1 and 1.
            See(what, Name(outer), string.Join(",", tags), inner.Length, inner[0].Length, Name(inner[0][0]));
        }

        [Fact]
        public void NestedObjectChangesReachTheirDelegates()
        {
            NestedDataObjectComToDotnetListener listener = new NestedDataObjectComToDotnetListener(dataObject, ComUtils.IPMSNestedDataObjectNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.NestedDataObjectCreatedEventDelegate = (o, tags, inner) => SeeNested("created", o, tags, inner);
                listener.NestedDataObjectChangedEventDelegate = (o, tags, inner) => SeeNested("changed", o, tags, inner);
                listener.NestedDataObjectRemovedEventDelegate = (o, tags, inner) => SeeNested("removed", o, tags, inner);
            });

            dataObject.Fire<IPMSNestedDataObjectNotify>(sink =>
            {
                FireNested((a, b, c, d, e) => sink.onNestedDataObjectAdded(ref a, b, c, ref d, e), 31);
                FireNested((a, b, c, d, e) => sink.onNestedDataObjectChanged(ref a, b, c, ref d, e), 32);
                FireNested((a, b, c, d, e) => sink.onNestedDataObjectRemoved(ref a, b, c, ref d, e), 33);
            });

            // Tag 31 with one group holding one nested object named result gives "created
            // dataObject 31 1 1 result".
            AssertSeen("created dataObject 31 1 1 result", "changed dataObject 32 1 1 result", "removed dataObject 33 1 1 result");
        }

        [Fact]
        public void TransientNestedObjectChangesReachTheirDelegates()
        {
            NestedDataObjectTransientComToDotnetListener listener = new NestedDataObjectTransientComToDotnetListener(dataObject, ComUtils.IPMSNestedDataObjectTransientNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.NestedDataObjectTransientCreatedEventDelegate = (o, tags, inner) => SeeNested("created", o, tags, inner);
                listener.NestedDataObjectTransientChangedEventDelegate = (o, tags, inner) => SeeNested("changed", o, tags, inner);
                listener.NestedDataObjectTransientRemovedEventDelegate = (o, tags, inner) => SeeNested("removed", o, tags, inner);
            });

            dataObject.Fire<IPMSNestedDataObjectTransientNotify>(sink =>
            {
                FireNested((a, b, c, d, e) => sink.onNestedDataObjectTransientAdded(ref a, b, c, ref d, e), 41);
                FireNested((a, b, c, d, e) => sink.onNestedDataObjectTransientChanged(ref a, b, c, ref d, e), 42);
                FireNested((a, b, c, d, e) => sink.onNestedDataObjectTransientRemoved(ref a, b, c, ref d, e), 43);
            });

            AssertSeen("created dataObject 41 1 1 result", "changed dataObject 42 1 1 result", "removed dataObject 43 1 1 result");
        }

        [Fact]
        public void ComponentControlChangesReachTheirDelegates()
        {
            ComponentStub component = new ComponentStub(ComUtils.IPMSComponentControlNotifyGuid);
            // Every control notification carries only the result pointer, which each delegate
            // resolves by Name.
            ComponentControlComToDotnetListener listener = new ComponentControlComToDotnetListener(component, ref ComUtils.IPMSComponentControlNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.ComponentControlInitializedEventDelegate = d => See("initialized", Name(d));
                listener.ComponentControlActivatedEventDelegate = d => See("activated", Name(d));
                listener.ComponentControlDeactivatedEventDelegate = d => See("deactivated", Name(d));
                listener.ComponentControlShutdownCompletedEventDelegate = d => See("shutdown", Name(d));
            });

            component.Fire<IPMSComponentControlNotify>(sink =>
            {
                sink.initialized(ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
                sink.activated(ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
                sink.deactivated(ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
                sink.shutdownCompleted(ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
            });

            AssertSeen("initialized result", "activated result", "deactivated result", "shutdown result");
        }

        [Fact]
        public void ComponentExitsReachTheirDelegate()
        {
            ComponentStub component = new ComponentStub(ComUtils.IPMSComponentControlNotifyExGuid);
            // componentExited is the only notification of this interface, tested on its own stub
            // built for the Ex IID.
            ComponentControlExComToDotnetListener listener = new ComponentControlExComToDotnetListener(component, ref ComUtils.IPMSComponentControlNotifyExGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.ComponentControlComponentExitedEventDelegate = d => See("exited", Name(d)));

            component.Fire<IPMSComponentControlNotifyEx>(sink => sink.componentExited(ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid)));

            AssertSeen("exited result");
        }

        [Fact]
        public void TaskControlChangesReachTheirDelegates()
        {
            ComponentStub component = new ComponentStub(ComUtils.IPMSTaskControlNotifyGuid);
            TaskControlComToDotnetListener listener = new TaskControlComToDotnetListener(component, ref ComUtils.IPMSTaskControlNotifyGuid);
            AssertDelegatesDecideUnadvise(listener, () =>
            {
                listener.TaskValidatedEventDelegate = (task, r) => See("validated", Name(task), Name(r));
                listener.TaskExecutedEventDelegate = (task, r) => See("executed", Name(task), Name(r));
                listener.TaskStoppedEventDelegate = r => See("stopped", Name(r));
                listener.TaskSuspendedEventDelegate = r => See("suspended", Name(r));
                listener.TaskResumedEventDelegate = r => See("resumed", Name(r));
            });

            component.Fire<IPMSTaskControlNotify>(sink =>
            {
                // taskValidated and taskExecuted pass two objects, dataObject as the task and
                // result as the second; stopped, suspended and resumed pass result only.
                sink.taskValidated(ref ComUtils.IPMSDataObjectGuid, Ptr(dataObject, ComUtils.IPMSDataObjectGuid), ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
                sink.taskExecuted(ref ComUtils.IPMSDataObjectGuid, Ptr(dataObject, ComUtils.IPMSDataObjectGuid), ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
                sink.taskStopped(ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
                sink.suspended(ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
                sink.resumed(ref ComUtils.IPMSDataObjectGuid, Ptr(result, ComUtils.IPMSDataObjectGuid));
            });

            AssertSeen("validated dataObject result", "executed dataObject result", "stopped result", "suspended result", "resumed result");
        }

        [Fact]
        public void SurveyExChangesReachTheirDelegateWithTheSurveySet()
        {
            ComponentStub component = new ComponentStub(ComUtils.IPMSSurveyExNotifyGuid);
            PureSurveyEx survey = new PureSurveyEx();
            SurveyExComToDotnetListener listener = new SurveyExComToDotnetListener(component, ComUtils.IPMSSurveyExNotifyGuid);
            // The survey set here is the object handed to the delegate as its first argument, so
            // ReferenceEquals records True. The second argument comes from the fired pointer.
            listener.SetSurveyEx(survey);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.SurveyExEventDelegate = (s, d) => See("survey", ReferenceEquals(s, survey), Name(d)));

            // This sink method takes only the pointer, with no IID argument beside it; the same
            // holds for the three tests that follow.
            component.Fire<IPMSSurveyExNotify>(sink => sink.OnSurveyExChanged(Ptr(result, ComUtils.IPMSDataObjectGuid)));

            AssertSeen("survey True result");
        }

        [Fact]
        public void ParameterFunctionChangesReachTheirDelegateWithTheFunctionSet()
        {
            ComponentStub component = new ComponentStub(ComUtils.IPMSParameterFunctionNotifyGuid);
            PureParameterFunction function = new PureParameterFunction();
            ParameterFunctionComToDotnetListener listener = new ParameterFunctionComToDotnetListener(component, ComUtils.IPMSParameterFunctionNotifyGuid);
            listener.SetParameterFunction(function);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.ParameterFunctionEventDelegate = (f, d) => See("parameter", ReferenceEquals(f, function), Name(d)));

            component.Fire<IPMSParameterFunctionNotify>(sink => sink.OnParameterFunctionChanged(Ptr(result, ComUtils.IPMSDataObjectGuid)));

            AssertSeen("parameter True result");
        }

        [Fact]
        public void ConfigureFunctionChangesReachTheirDelegateWithTheFunctionSet()
        {
            ComponentStub component = new ComponentStub(ComUtils.IPMSConfigureFunctionNotifyGuid);
            PureConfigureFunction function = new PureConfigureFunction();
            ConfigureFunctionComToDotnetListener listener = new ConfigureFunctionComToDotnetListener(component, ComUtils.IPMSConfigureFunctionNotifyGuid);
            listener.SetConfigureFunction(function);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.ConfigureFunctionEventDelegate = (f, d) => See("configure", ReferenceEquals(f, function), Name(d)));

            component.Fire<IPMSConfigureFunctionNotify>(sink => sink.OnConfigureFunctionChanged(Ptr(result, ComUtils.IPMSDataObjectGuid)));

            AssertSeen("configure True result");
        }

        [Fact]
        public void FSPControllerChangesReachTheirDelegateWithTheControllerSet()
        {
            ComponentStub component = new ComponentStub(ComUtils.IPMSFSPControllerNotifyGuid);
            PureFSPController controller = new PureFSPController();
            FSPControllerComToDotnetListener listener = new FSPControllerComToDotnetListener(component, ComUtils.IPMSFSPControllerNotifyGuid);
            listener.SetFSPController(controller);
            AssertDelegatesDecideUnadvise(listener, () =>
                listener.FSPControllerEventDelegate = (c, d) => See("controller", ReferenceEquals(c, controller), Name(d)));

            component.Fire<IPMSFSPControllerNotify>(sink => sink.OnFSPControllerChanged(Ptr(result, ComUtils.IPMSDataObjectGuid)));

            AssertSeen("controller True result");
        }

        // Advising and unadvising.
        [Fact]
        public void UnadvisedListenersHearNothingMore()
        {
            JobComToDotnetListener listener = new JobComToDotnetListener(job, ref ComUtils.IPMSJobNotifyGuid);
            listener.JobEventDelegate = (j, status, progress, completion) => See("changed", progress);
            job.Fire<IPMSJobNotify>(sink => sink.onJobChanged(ref ComUtils.IPMSJobGuid, Ptr(job, ComUtils.IPMSJobGuid), 1, 10, 100));

            // After Unadvise, the second firing with progress 20 reaches no delegate, so only
            // "changed 10" is recorded.
            listener.Unadvise();
            job.Fire<IPMSJobNotify>(sink => sink.onJobChanged(ref ComUtils.IPMSJobGuid, Ptr(job, ComUtils.IPMSJobGuid), 1, 20, 100));
            // A second Unadvise on the same listener must complete without throwing.
            listener.Unadvise();

            AssertSeen("changed 10");
            // After unadvising, no sink stays registered on the job for this notify IID.
            Assert.Equal(0, job.SinkCount(ComUtils.IPMSJobNotifyGuid));

            // Listeners built on a source without this connection point, either a queue created
            // with other IIDs or a bare object, must also unadvise without throwing.
            new JobComToDotnetListener(queue, ref ComUtils.IPMSJobNotifyGuid).Unadvise();
            new JobComToDotnetListener(new object(), ref ComUtils.IPMSJobNotifyGuid).Unadvise();
        }

        // The error path of a notification with the wrong IID.
        [Fact]
        public void WrongIidsAreRefusedWithTheParsedComException()
        {
            // Both pointers are created once and shared by all entries; since no entry reaches a
            // delegate, which object they point to does not affect the outcome.
            IntPtr jobPointer = Ptr(job, ComUtils.IPMSJobGuid);
            IntPtr data = Ptr(result, ComUtils.IPMSDataObjectGuid);
            // None of the arguments here expects this IID. Each refusal passes it in one IID
            // position, either the source's or the second object's.
            Guid wrong = ComUtils.IPMSLongGuid;
            Action see = () => See("called");
            // Each entry calls the sink method directly instead of firing through a stub, so the
            // exception reaches the test itself. The user-progress entry passes the performer IID
            // as its source IID, and that too must be refused.
            var refusals = new List<Action>
            {
                () => new JobComToDotnetListener(job, ref ComUtils.IPMSJobNotifyGuid) { JobEventDelegate = (a, b, c, d) => see() }.onJobChanged(ref wrong, jobPointer, 1, 2, 3),
                () => new JobQueueComToDotnetListener(queue, ref ComUtils.IPMSJobQueueNotifyGuid) { JobQueueStatusEventDelegate = (a, b) => see() }.onJobQueueStatusChanged(ref wrong, jobPointer, 1),
                () => new JobQueueComToDotnetListener(queue, ref ComUtils.IPMSJobQueueNotifyGuid) { JobQueueAddedEventDelegate = (a, b) => see() }.onJobQueueJobAdded(ref ComUtils.IPMSJobQueueGuid, jobPointer, ref wrong, jobPointer),
                () => new JobQueueComToDotnetListener(queue, ref ComUtils.IPMSJobQueueNotifyGuid) { JobQueueRemovedEventDelegate = (a, b) => see() }.onJobQueueJobRemoved(ref wrong, jobPointer, ref ComUtils.IPMSJobGuid, jobPointer),
                () => new JobQueueEligibleJobComToDotnetListener(queue, ref ComUtils.IPMSJobQueueEligibleJobNotifyGuid) { JobQueueEligibleJobEventDelegate = (a, b) => see() }.onJobQueueEligibleJobAvailable(ref wrong, jobPointer, ref ComUtils.IPMSJobGuid, jobPointer),
                () => new JobSchedulerComToDotnetListener(job, ref ComUtils.IPMSJobSchedulerNotifyGuid) { JobSchedulerEventDelegate = (a, b) => see() }.onJobSchedulerChanged(ref wrong, jobPointer, 1),
                () => new PerformerComToDotnetListener(performer, ComUtils.IPMSPerformerNotifyGuid) { PerformerEventDelegate = (a, b, c) => see() }.onPerformerChanged(ref wrong, jobPointer, 1, 1),
                () => new PerformerProgressComToDotnetListener(performer, ComUtils.IPMSPerformerProgressNotifyGuid) { ProgressEventDelegate = (a, b, c, d) => see() }.onPerformerProgressChanged(ref ComUtils.IPMSPerformerGuid, jobPointer, 1, 2, ref wrong, data),
                () => new ServiceStatusComToDotnetListener(job, ComUtils.IPMSServiceStatusNotifyGuid) { ServiceStatusEventDelegate = (a, b) => see() }.onServiceStatusChanged(ref wrong, jobPointer, 1),
                () => new UserProgressComToDotnetListener(job, ComUtils.IPMSUserProgressNotifyGuid) { UserProgressEventDelegate = (a, b) => see() }.onUserProgress(ref ComUtils.IPMSPerformerGuid, jobPointer, 0.5f),
                () => new ComponentControlComToDotnetListener(job, ref ComUtils.IPMSComponentControlNotifyGuid) { ComponentControlActivatedEventDelegate = a => see() }.activated(ref wrong, data),
                () => new ComponentControlExComToDotnetListener(job, ref ComUtils.IPMSComponentControlNotifyExGuid) { ComponentControlComponentExitedEventDelegate = a => see() }.componentExited(ref wrong, data),
                () => new TaskControlComToDotnetListener(job, ref ComUtils.IPMSTaskControlNotifyGuid) { TaskResumedEventDelegate = a => see() }.resumed(ref wrong, data),
                () => new TaskControlComToDotnetListener(job, ref ComUtils.IPMSTaskControlNotifyGuid) { TaskExecutedEventDelegate = (a, b) => see() }.taskExecuted(ref ComUtils.IPMSDataObjectGuid, data, ref wrong, data),
                () => new DataAttributeComToDotnetListener(dataObject, ComUtils.IPMSDataAttributeNotifyGuid) { DataAttributeCreatedEventDelegate = (a, b, c) => see() }.onDataAttributeAdded(ref ComUtils.IPMSDataObjectGuid, data, 1, ref wrong, data),
                () => new DataAttributeTransientComToDotnetListener(dataObject, ComUtils.IPMSDataAttributeTransientNotifyGuid) { DataAttributeTransientChangedEventDelegate = (a, b, c) => see() }.onDataAttributeTransientChanged(ref wrong, data, 1, ref ComUtils.IPMSDataAttributeValueGuid, data),
                () => new NestedDataObjectComToDotnetListener(dataObject, ComUtils.IPMSNestedDataObjectNotifyGuid) { NestedDataObjectCreatedEventDelegate = (a, b, c) => see() }.onNestedDataObjectAdded(ref wrong, data, 1, ref ComUtils.IPMSDataObjectGuid, data),
                () => new NestedDataObjectTransientComToDotnetListener(dataObject, ComUtils.IPMSNestedDataObjectTransientNotifyGuid) { NestedDataObjectTransientCreatedEventDelegate = (a, b, c) => see() }.onNestedDataObjectTransientAdded(ref ComUtils.IPMSDataObjectGuid, data, 1, ref wrong, data),
            };

            foreach (Action refusal in refusals)
            {
                // Every refusal is expected as a COMException carrying E_FAIL, with a message that
                // begins "Unknown exception generated".
                COMException refused = Assert.Throws<COMException>(refusal);
                Assert.Equal(E_FAIL, refused.ErrorCode);
                Assert.StartsWith("Unknown exception generated", refused.Message);
            }
            // Nothing was recorded, so each listener checks the IID before calling any delegate.
            AssertSeen();
        }

        // A subscriber's error reaches the COM source, as the error of a wrong IID does.
        [Fact]
        public void DataListenersPassOnTheErrorsOfTheirSubscribers()
        {
            // The delegate records its argument before throwing, which proves it was reached
            // before the error.
            Action<string> fail = what => { See(what); throw new InvalidOperationException(); };
            // These two notifications carry no IIDs, so the only error here comes from the
            // subscriber.
            var failures = new List<Action>
            {
                () => new DataObjectComToDotnetListener(dataObject, ComUtils.IPMSDataObjectNotifyGuid) { DataObjectDeletedEventDelegate = roid => fail(roid) }.onDataDeleted("gone"),
                () => new DataChildrenComToDotnetListener(dataObject, ComUtils.IPMSDataChildrenNotifyGuid) { DataChildrenCreatedEventDelegate = (parent, list) => fail(parent) }.onDataChildrenCreated("parent", 0, new string[0]),
            };

            foreach (Action failure in failures)
            {
                // The InvalidOperationException does not reach the caller as itself: the listener
                // passes it on as a COMException carrying E_FAIL.
                Assert.Equal(E_FAIL, Assert.Throws<COMException>(failure).ErrorCode);
            }
            // Both delegates ran, in order, before their errors were raised.
            AssertSeen("gone", "parent");
        }
    }
}
