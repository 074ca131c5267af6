namespace Zentevik.EvvaVex.Private.Base.Utilities.Threading
{
    /// <summary>
    /// A piece of work that MtaThreadUtil performs.
    /// </summary>
    public abstract class Task
    {
        /// <summary>
        /// The work.
        /// </summary>
        public abstract void Run();
    }
}
