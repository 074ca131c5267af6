/*
 * Three event callbacks: one gets a roid string; two get an outer data object, tags and inner
 * items.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    public delegate void DataObjectEventHandler(string roid);

    public delegate void DataAttributeEventHandler(IDataObject outerObject, uint[] tags, IDataAttributeValue[] innerObjects);

    public delegate void NestedDataObjectEventHandler(IDataObject outerObject, uint[] tags, IDataObject[][] innerObjects);
}
