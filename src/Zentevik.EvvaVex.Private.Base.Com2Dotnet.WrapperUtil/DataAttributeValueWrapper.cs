using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// Pure .NET wrapper of a COM data attribute value.
    /// </summary>
    public class DataAttributeValueWrapper : PureDotnetBaseWrapper, IDataAttributeValue
    {
    }
}
