/*
 * Callback with an untyped sender and a data object of event data.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.FSF.SessionManagement
{
    public delegate void FieldServiceStateChangedEventHandler(object sender, IDataObject eventData);
}
