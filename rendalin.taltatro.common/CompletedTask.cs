/*
 * Supplies already finished tasks, built once in static constructors and shared by every caller: a
 * plain one, and one per type argument whose result is default(T).
 */
using System.Threading.Tasks;

namespace rendalin.taltatro.common
{
    public static class CompletedTask
    {
        public static Task Task { get; private set; }

        static CompletedTask()
        {
            TaskCompletionSource<int> l_CompletionSource = new TaskCompletionSource<int>();
            // Completing the source before assigning Task means no caller can ever see a pending
            // task.
            l_CompletionSource.SetResult(0);
            Task = l_CompletionSource.Task;
        }
    }

    public static class CompletedTask<T>
    {
        public static Task<T> Task { get; private set; }

        static CompletedTask()
        {
            TaskCompletionSource<T> l_CompletionSource = new TaskCompletionSource<T>();
            l_CompletionSource.SetResult(default(T));
            Task = l_CompletionSource.Task;
        }
    }
}
