/*
 * Event callbacks that deliver string lists, one also naming a parent roid.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    public delegate void DataRepositoryEventHandler(string[] list);

    public delegate void DataChildrenEventHandler(string parentRoid, string[] list);
}
