/*
 * Callback reporting a scheduler together with whether it is disabled.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler
{
    public delegate void JobSchedulerEventHandler(IJobScheduler jobScheduler, bool disabled);
}
