// Stand-in for the Windows Runtime's Windows.Foundation (asynchronous operations, typed events, collections),
// written for this project: no Windows runtime exists on Linux. Only what the project calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    /// <summary>
    /// Empty in this stub, while the Windows Runtime's IAsyncInfo has Id, Status, ErrorCode, Cancel
    /// and Close.
    /// </summary>
    public interface IAsyncInfo
    {
    }

    public interface IAsyncAction : IAsyncInfo
    {
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Collections
{
    public interface IObservableVector<T> : IList<T>
    {
    }

    public interface IPropertySet : IDictionary<string, object>
    {
    }
}

namespace Windows.Foundation.Metadata
{
    internal static class StandInNamespace
    {
    }
}

namespace StandIn
{
    // An asynchronous action or operation of the stand-in: a Task.
    internal sealed class AsyncAction : IAsyncAction
    {
        public readonly Task Task;

        public AsyncAction(Task task)
        {
            Task = task;
        }
    }

    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        public readonly Task<TResult> Task;

        public AsyncOperation(Task<TResult> task)
        {
            Task = task;
        }
    }

    internal static class Async
    {
        public static IAsyncAction Action(Task task)
        {
            return new AsyncAction(task);
        }

        public static IAsyncAction Action(Action action)
        {
            try
            {
                action();
                return new AsyncAction(Task.CompletedTask);
            }
            catch (Exception exception)
            {
                return new AsyncAction(Task.FromException(exception));
            }
        }

        public static IAsyncOperation<TResult> Operation<TResult>(Task<TResult> task)
        {
            return new AsyncOperation<TResult>(task);
        }

        public static IAsyncOperation<TResult> Operation<TResult>(Func<TResult> function)
        {
            try
            {
                return new AsyncOperation<TResult>(Task.FromResult(function()));
            }
            catch (Exception exception)
            {
                return new AsyncOperation<TResult>(Task.FromException<TResult>(exception));
            }
        }
    }
}

namespace System
{
    // What makes the Windows Runtime's asynchronous actions and operations awaitable.
    public static class WindowsRuntimeSystemExtensions
    {
        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            // Works only with the stub's own StandIn.AsyncAction, so any other IAsyncAction throws
            // InvalidCastException here, unlike the library's extension, which accepts any
            // implementation.
            return ((StandIn.AsyncAction)source).Task.GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((StandIn.AsyncOperation<TResult>)source).Task.GetAwaiter();
        }
    }
}
