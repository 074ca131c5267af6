/*
 * Empty interface that the scheduler event callback receives as its sender.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler
{
    public interface IJobScheduler
    {
    }
}
