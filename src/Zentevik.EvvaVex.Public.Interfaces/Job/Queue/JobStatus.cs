/*
 * Enum declaring no named members; job callbacks pass it as status.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    public enum JobStatus
    {
    }
}
