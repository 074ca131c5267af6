/*
 * Empty enum: it declares no named status values.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    public enum PerformerStatus
    {
    }
}
