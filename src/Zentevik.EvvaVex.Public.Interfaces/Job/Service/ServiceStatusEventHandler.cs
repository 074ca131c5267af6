/*
 * Callback passing a service status object and an integer status.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job.Service
{
    public delegate void ServiceStatusEventHandler(IServiceStatus serviceStatus, int status);
}
