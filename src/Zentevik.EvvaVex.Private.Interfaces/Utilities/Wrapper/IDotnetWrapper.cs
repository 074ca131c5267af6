namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper
{
    /// <summary>
    /// A pure .NET wrapper of a COM object.
    /// </summary>
    public interface IDotnetWrapper
    {
        object GetExternalCOMObject();

        IDotnetWrapper SetExternalCOMObject(object externCOMObject);
    }
}
