/*
 * Declares an empty interface, so it has no members to implement.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk
{
    public interface IBulkData
    {
    }
}
