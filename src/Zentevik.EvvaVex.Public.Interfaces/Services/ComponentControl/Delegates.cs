/*
 * Component and task callbacks: two deliver a result data object, the third a task data object
 * with its result.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.ComponentControl
{
    public delegate void ComponentControlEventHandler(IDataObject resultDo);

    public delegate void TaskExecutionControlEventHandler(IDataObject resultDo);

    public delegate void TaskControlEventHandler(IDataObject task, IDataObject result);
}
