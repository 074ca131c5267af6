/*
 * Empty interface that performer event callbacks take as their source.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    public interface IPerformer
    {
    }
}
