/*
 * Maps either a COM component type name or a pure .NET object to a delegate that builds the
 * matching wrapper. GetWrapperFor picks the direction. A non-null type string goes through a
 * string switch over the PureDotnetWrapperFactory constants; a null string falls through to type
 * tests on the instance. No state is kept, each returned delegate makes a new wrapper every time
 * it is invoked, and null means there is no wrapper to build.
 */
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;
using Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler;
using Zentevik.EvvaVex.Public.Interfaces.Job.Service;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// The wrapper generator that both wrapper factories load by name: the table of wrapper classes.
    /// </summary>
    public class WrapperFactory : IWrapperGenerator
    {
        /// <summary>
        /// With a component type: creates the pure .NET wrapper registered for that COM type.
        /// With null: creates the COM wrapper of the pure object's public interface.
        /// Null when no wrapper is registered.
        /// </summary>
        public CreateObjectInstance GetWrapperFor(object instance, string componentType)
        {
            // A non-null componentType wins even when an instance is also given; the instance is
            // then ignored.
            if (componentType != null)
            {
                return GetPureDotnetWrapperFor(componentType);
            }
            // With no type string, a null instance fails every is test and so yields null.
            return GetComWrapperFor(instance);
        }

        private static CreateObjectInstance GetPureDotnetWrapperFor(string componentType)
        {
            // A C# string switch compares ordinally and case-sensitively, so a type name that
            // differs from a constant only in case returns null.
            switch (componentType)
            {
                // Three data object kinds map to one DataObjectWrapper. A new kind needs a case
                // here, or it returns null.
                case PureDotnetWrapperFactory.DATAOBJECT_TYPE:
                case PureDotnetWrapperFactory.PERSISTENTDATAOBJECT_TYPE:
                case PureDotnetWrapperFactory.HIERARCHICALDATAOBJECT_TYPE:
                    // The lambda defers construction, so a wrapper is built only when the caller
                    // invokes the returned delegate, and again on each invocation.
                    return () => new DataObjectWrapper();

                // All twenty-one scalar, array and bulk kinds, from here to BULKDATA_TYPE, share
                // DataAttributeValueWrapper.
                case PureDotnetWrapperFactory.SHORT_TYPE:
                case PureDotnetWrapperFactory.UNSIGNEDSHORT_TYPE:
                case PureDotnetWrapperFactory.LONG_TYPE:
                case PureDotnetWrapperFactory.UNSIGNEDLONG_TYPE:
                case PureDotnetWrapperFactory.HYPER_TYPE:
                case PureDotnetWrapperFactory.FLOAT_TYPE:
                case PureDotnetWrapperFactory.DOUBLE_TYPE:
                case PureDotnetWrapperFactory.STRING_TYPE:
                case PureDotnetWrapperFactory.DATAROID_TYPE:
                case PureDotnetWrapperFactory.BYTEARRAY_TYPE:
                case PureDotnetWrapperFactory.SHORTARRAY_TYPE:
                case PureDotnetWrapperFactory.UNSIGNEDSHORTARRAY_TYPE:
                case PureDotnetWrapperFactory.LONGARRAY_TYPE:
                case PureDotnetWrapperFactory.UNSIGNEDLONGARRAY_TYPE:
                case PureDotnetWrapperFactory.HYPERARRAY_TYPE:
                case PureDotnetWrapperFactory.FLOATARRAY_TYPE:
                case PureDotnetWrapperFactory.DOUBLEARRAY_TYPE:
                case PureDotnetWrapperFactory.STRINGARRAY_TYPE:
                case PureDotnetWrapperFactory.DATAROIDARRAY_TYPE:
                case PureDotnetWrapperFactory.DATAOBJECTARRAY_TYPE:
                case PureDotnetWrapperFactory.BULKDATA_TYPE:
                    return () => new DataAttributeValueWrapper();

                // Job, queue, scheduler, performer and service each get their own wrapper class.
                case PureDotnetWrapperFactory.JOB_TYPE:
                    return () => new JobWrapper();

                case PureDotnetWrapperFactory.JOBQUEUE_TYPE:
                    return () => new JobQueueWrapper();

                case PureDotnetWrapperFactory.JOBSCHEDULER_TYPE:
                    return () => new JobSchedulerWrapper();

                case PureDotnetWrapperFactory.PERFORMER_TYPE:
                    return () => new PerformerWrapper();

                case PureDotnetWrapperFactory.SERVICE_TYPE:
                    return () => new ServiceStatusWrapper();
            }
            return null;
        }

        /// <summary>
        /// The is tests run in this order and the first match wins. For example, an object
        /// implementing both IDataObject and IJob gets ComDataObjectWrapper, so a new interface
        /// must be placed where its precedence is right.
        /// </summary>
        private static CreateObjectInstance GetComWrapperFor(object pureInstance)
        {
            if (pureInstance is IDataObject)
            {
                return () => new ComDataObjectWrapper();
            }
            if (pureInstance is IDataAttributeValue)
            {
                return () => new ComDataAttributeValueWrapper();
            }
            if (pureInstance is IJob)
            {
                return () => new ComJobWrapper();
            }
            if (pureInstance is IJobQueue)
            {
                return () => new ComJobQueueWrapper();
            }
            if (pureInstance is IJobScheduler)
            {
                return () => new ComJobSchedulerWrapper();
            }
            if (pureInstance is IPerformer)
            {
                return () => new ComPerformerWrapper();
            }
            if (pureInstance is IServiceStatus)
            {
                return () => new ComServiceStatusWrapper();
            }
            // Reached when the instance implements none of the seven interfaces tested above.
            return null;
        }
    }
}
