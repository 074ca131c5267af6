/*
 * Empty interface; the configure function callback passes it as sender.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Services.FSF.Controller
{
    public interface IConfigureFunction
    {
    }
}
