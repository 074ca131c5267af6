namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper
{
    /// <summary>
    /// An object that decorates another one.
    /// </summary>
    public interface IDecorator
    {
        object GetDecoratedObject();

        IDecorator SetDecoratedObject(object obj);

        IDecorator SetDecoratedClassIdentifier(string id);
    }
}
