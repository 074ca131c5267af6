using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// COM wrapper of a pure .NET data attribute value.
    /// </summary>
    public class ComDataAttributeValueWrapper : ComBaseWrapper, IPMSDataAttributeValue
    {
    }
}
