/*
 * Runs the async factory once, on the thread pool, at first use. The instance is awaitable, and
 * every await shares that one task.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MelnoBex.Helpers
{
    public class AsyncLazy<T> : Lazy<Task<T>>
    {
        public AsyncLazy(Func<Task<T>> factory) : base(() => Task.Run(factory))
        {
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return Value.GetAwaiter();
        }
    }
}
