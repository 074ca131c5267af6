/*
 * Callback giving a source object and its user progress as float.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.Job
{
    public delegate void UserProgressEventHandler(object source, float userProgress);
}
