/*
 * Runs a factory at most once, on the thread pool, when first awaited or started. Every awaiter
 * then shares the same cached task, including its result or fault.
 */
using System;
using System.Runtime;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace selrorex
{
    public class AsyncLazy<T>
    {
        readonly Lazy<Task<T>> instance;

        public AsyncLazy(Func<T> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public AsyncLazy(Func<Task<T>> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return instance.Value.GetAwaiter();
        }

        public void Start()
        {
            // Forces creation so the factory starts now without the caller waiting for it.
            _ = instance.Value;
        }
    }
}
