namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper
{
    /// <summary>
    /// Gives the creation function of the wrapper for an object.
    /// </summary>
    public interface IWrapperGenerator
    {
        /// <summary>
        /// With a component type: the pure .NET wrapper of that COM type; with null: the COM wrapper
        /// of the pure object. Null when no wrapper is registered.
        /// </summary>
        CreateObjectInstance GetWrapperFor(object instance, string componentType);
    }
}
