// The phone's main (UI) thread: one thread that runs posted work in order, as Android's main looper
// does. Async void methods started on it are counted, so the phone can tell when a command has ended.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Launcher;

public sealed class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback Work, object State)> _queue = new();
    readonly Thread _thread;
    int _pending;
    int _operations;

    /// <summary>Called on the loop after each piece of work, with the exception it threw, if any.</summary>
    public event Action<Exception> AfterWork;

    public MainLoop()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    /// <summary>No posted work waiting or running and no async void method unfinished.</summary>
    public bool IsIdle => Volatile.Read(ref _pending) == 0 && Volatile.Read(ref _operations) == 0;

    /// <summary>True when no posted work is waiting or running (async void methods may be awaiting).</summary>
    public bool IsQueueEmpty => Volatile.Read(ref _pending) == 0;

    public bool IsMainThread => Thread.CurrentThread == _thread;

    public override void Post(SendOrPostCallback d, object state)
    {
        Interlocked.Increment(ref _pending);
        try { _queue.Add((d, state)); }
        catch (InvalidOperationException) { Interlocked.Decrement(ref _pending); } // the phone is off
    }

    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsMainThread)
        {
            d(state);
            return;
        }
        Exception error = null;
        using var done = new ManualResetEventSlim();
        Post(_ =>
        {
            try { d(state); }
            catch (Exception ex) { error = ex; }
            finally { done.Set(); }
        }, null);
        done.Wait();
        if (error != null)
            ExceptionDispatchInfo.Throw(error);
    }

    public override void OperationStarted() => Interlocked.Increment(ref _operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

    public override SynchronizationContext CreateCopy() => this;

    public void Stop() => _queue.CompleteAdding();

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var (work, state) in _queue.GetConsumingEnumerable())
        {
            Exception error = null;
            try { work(state); }
            catch (Exception ex) { error = ex; }
            try { AfterWork?.Invoke(error); }
            finally { Interlocked.Decrement(ref _pending); }
        }
    }
}
