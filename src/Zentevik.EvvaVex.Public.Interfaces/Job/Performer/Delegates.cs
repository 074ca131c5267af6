/*
 * Performer callbacks: one reports status and a hanging flag, the other progress, completion and a
 * data object.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Job.Performer
{
    public delegate void PerformerEventHandler(IPerformer performer, PerformerStatus status, bool hanging);

    public delegate void PerformerProgressEventHandler(IPerformer performer, int progress, int completion, IDataObject dataObject);
}
