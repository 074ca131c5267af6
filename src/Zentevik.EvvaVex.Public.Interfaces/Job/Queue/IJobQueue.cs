/*
 * Empty interface, passed as the queue argument in queue event callbacks.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    public interface IJobQueue
    {
    }
}
