/*
 * Job and queue callbacks: job status with progress and completion, queue plus job events, and a
 * queue's disabled flag.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job.Queue
{
    public delegate void JobEventHandler(IJob job, JobStatus status, int progress, int completion);

    public delegate void JobQueueEventHandler(IJobQueue jobQueue, IJob job);

    public delegate void JobQueueEligibleJobEventHandler(IJobQueue jobQueue, IJob job);

    public delegate void JobQueueStatusEventHandler(IJobQueue jobQueue, bool disabled);
}
