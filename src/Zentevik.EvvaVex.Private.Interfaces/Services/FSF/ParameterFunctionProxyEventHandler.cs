/*
 * Declares a callback that receives a result data object.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.Services.FSF
{
    public delegate void ParameterFunctionProxyEventHandler(IDataObject resultDo);
}
