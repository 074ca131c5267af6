// Stand-ins for the product's native COM components that the framework wraps: each implements
// the IPMS interface of its kind and sources the notify interfaces it is constructed with.
using System;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Performer;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Scheduler;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Service;

namespace ComStubs
{
    public class JobStub : ComponentStub, IPMSJob
    {
        public JobStub(params Guid[] sourcedIids) : base(sourcedIids)
        {
        }
    }

    public class JobQueueStub : ComponentStub, IPMSJobQueue
    {
        public JobQueueStub(params Guid[] sourcedIids) : base(sourcedIids)
        {
        }
    }

    public class JobSchedulerStub : ComponentStub, IPMSJobScheduler
    {
        public JobSchedulerStub(params Guid[] sourcedIids) : base(sourcedIids)
        {
        }
    }

    public class PerformerStub : ComponentStub, IPMSPerformer
    {
        public PerformerStub(params Guid[] sourcedIids) : base(sourcedIids)
        {
        }
    }

    public class ServiceStatusStub : ComponentStub, IPMSServiceStatus
    {
        public ServiceStatusStub(params Guid[] sourcedIids) : base(sourcedIids)
        {
        }
    }

    public class DataObjectStub : ComponentStub, IPMSDataObject
    {
        public DataObjectStub(params Guid[] sourcedIids) : base(sourcedIids)
        {
        }
    }

    public class PersistentDataObjectStub : DataObjectStub, IPMSPersistentDataObject
    {
        public PersistentDataObjectStub(params Guid[] sourcedIids) : base(sourcedIids)
        {
        }
    }

    public class HierarchicalDataObjectStub : DataObjectStub, IPMSHierarchicalDataObject
    {
        public HierarchicalDataObjectStub(params Guid[] sourcedIids) : base(sourcedIids)
        {
        }
    }

    /// <summary>
    /// A data attribute value of kind long.
    /// </summary>
    public class LongValueStub : ComponentStub, IPMSDataAttributeValue, IPMSLong
    {
    }

    /// <summary>
    /// A data attribute value of kind hyper array.
    /// </summary>
    public class HyperArrayValueStub : ComponentStub, IPMSDataAttributeValue, IPMSHyperArray
    {
    }
}
