using System;

namespace PrineFen.Foundation
{
    // Two framework versions name the same status differently; the aliases give every caller one meaning.
    public enum AsyncOperationStatusId
    {
        Pending,
        /// <summary>
        /// Pending is 0, so a status that was never set reads as Pending, None or Literal.
        /// </summary>
        None = Pending,
        Literal = Pending,
        Executing,
        Running = Executing,
        WaitingForCompletion = Executing,
        WaitHandle = Executing,
        CompletedSuccessfully,
        Success = CompletedSuccessfully,
        Completed = CompletedSuccessfully,
        CompletedWithError,
        Error = CompletedWithError,
        Failed = CompletedWithError,
    }

    public interface IAsyncWaitHandle
    {
        bool IsCompleted { get; }

        // The object to yield in a coroutine to wait for the operation.
        object WaitHandle { get; }
    }

    public interface IAsyncOperation : IAsyncWaitHandle, INamedContext
    {
        /// <summary>
        /// Check IsCompletedSuccessfully before reading Result of an IAsyncOperation&lt;T&gt;, as
        /// LoadContentInternal does.
        /// </summary>
        bool IsCompletedSuccessfully { get; }
        float Progress { get; }
        AsyncOperationStatusId Status { get; }
        string StatusText { get; }
    }

    public interface IAsyncOperation<T> : IAsyncOperation
    {
        T Result { get; }
    }

    public interface IAsyncQueueItemFactory
    {
        IAsyncQueueItem CreateItem(string itemName, Func<object> opFactory);
        IAsyncQueueItem CreateItemGroup(string groupName);
    }

    public interface IAsyncQueueItem : IAsyncQueueItemFactory
    {
        event EventHandler OperationCompleted;
        event EventHandler OperationCompletedSuccessfully;
        event EventHandler OperationFailed;

        bool IgnoreOperationError { get; set; }
        float Weight { get; set; }
        IAsyncOperation Operation { get; }
    }

    // Runs its items one after another, groups in parallel.
    public interface IAsyncQueue : IAsyncOperation, IAsyncQueueItemFactory
    {
        IAsyncQueueItem FailedItem { get; }
    }

    /// <summary>
    /// These are bit flags: combine them with | and test with (flags &amp; InvokeFirstTime) != 0.
    /// None is 0, so it cannot be tested that way.
    /// </summary>
    [Flags]
    public enum TimedOperationFlags
    {
        None = 0,
        InvokeFirstTime = 1 << 0,
    }

    // The work of a timed operation: started every repeat timeout, completed when its async result is.
    public interface ITimedOperationDelegate
    {
        object OnOperationStarted(float timeSinceLast);
        bool OnOperationCompleted(object asyncResult);
    }

    public interface ITimedOperation : IDisposable
    {
        int RepeatTimeout { get; }
        int MinRepeatTimeout { get; }

        void Run();
        void Reset();
    }

    /// <summary>
    /// Has the members of Foundation's IReadOnlyCollection&lt;T&gt; but does not inherit it, so it
    /// cannot be passed as one.
    /// </summary>
    public interface ITimedOperationCollection : System.Collections.Generic.IEnumerable<ITimedOperation>
    {
        int Count { get; }
        bool IsEmpty { get; }

        ITimedOperation Add(int repeatTimeout, int minRepeatTimeout, ITimedOperationDelegate op, TimedOperationFlags flags = TimedOperationFlags.None);
        void Clear();
        bool Contains(ITimedOperation op);
        ITimedOperation[] ToArray();
    }
}
