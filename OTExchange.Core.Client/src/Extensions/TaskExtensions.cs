/*
 * Attaches a callback to a task that runs only when the task ends in one chosen state: canceled,
 * completed successfully or faulted. Each method wraps ContinueWith with the matching OnlyOn
 * option and discards the continuation task. The caller therefore cannot await the callback, and
 * an exception the callback throws is not seen by the caller. When the task ends in any other
 * state, the continuation is canceled and the callback never runs.
 */
using System.Threading.Tasks;

namespace OTExchange.Core.Client.Extensions
{
    public static class TaskExtensions
    {
        public static void OnCanceled<T>(this Task<T> task, System.Action<Task<T>> action)
        {
            task.ContinueWith(action, TaskContinuationOptions.OnlyOnCanceled);
        }

        public static void OnCanceled(this Task task, System.Action<Task> action)
        {
            task.ContinueWith(action, TaskContinuationOptions.OnlyOnCanceled);
        }

        public static void OnCompleted(this Task task, System.Action<Task> action)
        {
            task.ContinueWith(action, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        public static void OnCompleted<T>(this Task<T> task, System.Action<Task<T>> action)
        {
            task.ContinueWith(action, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        public static void OnFaulted<T>(this Task<T> task, System.Action<Task<T>> action)
        {
            task.ContinueWith(action, TaskContinuationOptions.OnlyOnFaulted);
        }

        public static void OnFaulted(this Task task, System.Action<Task> action)
        {
            task.ContinueWith(action, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
