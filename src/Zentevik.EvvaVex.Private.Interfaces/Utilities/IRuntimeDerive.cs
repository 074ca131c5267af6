namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
    /// <summary>
    /// Derives runtime information of COM objects and creates them by identifier.
    /// </summary>
    public interface IRuntimeDerive
    {
        string GetRuntimeInfo(object obj);

        object GetDecoratedClassObject(string identifier, bool inProc);
    }
}
