/*
 * Empty interface; event delegates here pass data objects as this type.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    public interface IDataObject
    {
    }
}
