/*
 * Empty interface passed to the service status callback.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job.Service
{
    public interface IServiceStatus
    {
    }
}
