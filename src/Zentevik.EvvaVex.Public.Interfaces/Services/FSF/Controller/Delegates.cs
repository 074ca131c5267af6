/*
 * Controller event callbacks, one delegate per source interface: each passes the raising object,
 * typed as that interface, plus a data object holding the event data.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller
{
    public delegate void SurveyEventHandler(ISurveyEx surveyEx, IDataObject eventData);

    public delegate void FSPControllerEventHandler(IFSPController fspController, IDataObject eventData);

    public delegate void ParameterFunctionEventHandler(IParameterFunction parameterFunction, IDataObject eventData);

    public delegate void ConfigureFunctionEventHandler(IConfigureFunction configureFunction, IDataObject eventData);
}
