/*
 * Declares the callback through which a queued Task is handed back to be performed.
 */
namespace Verso
{
    interface ITaskProcessor
    {
        void PerformTask(Task task);
    }
}
