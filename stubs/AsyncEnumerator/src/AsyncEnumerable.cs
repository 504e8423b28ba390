// Stand-in for the AsyncEnumerator package (namespace Dasync.Collections): an IAsyncEnumerable<T>
// fed by a producer delegate that hands items over one at a time with Yield.ReturnAsync and ends
// early with Yield.Break, plus ForEachAsync.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dasync.Collections
{
    /// <summary>
    /// Thrown by Yield.Break and into a producer whose consumer stopped early; it ends the
    /// enumeration without an error.
    /// </summary>
    public class AsyncEnumerationCanceledException : OperationCanceledException
    {
        public AsyncEnumerationCanceledException() : base("The async enumeration was canceled.") { }
    }

    public sealed class Yield<T>
    {
        private readonly AsyncEnumerable<T>.Enumerator _enumerator;

        internal Yield(AsyncEnumerable<T>.Enumerator enumerator)
        {
            _enumerator = enumerator;
        }

        /// <summary>
        /// Hands the item to the consumer; completes when the consumer asks for the next one.
        /// </summary>
        public Task ReturnAsync(T item) => _enumerator.Return(item);

        public void Break() => throw new AsyncEnumerationCanceledException();
    }

    public static class AsyncEnumerable
    {
        public static IAsyncEnumerable<T> CreateEnumerable<T>(Func<Yield<T>, Task> producer) => new AsyncEnumerable<T>(producer);

        public static async Task ForEachAsync<T>(this IAsyncEnumerable<T> source, Func<T, Task> action, CancellationToken cancellationToken = default)
        {
            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                await action(item).ConfigureAwait(false);
            }
        }
    }

    public class AsyncEnumerable<T> : IAsyncEnumerable<T>
    {
        private readonly Func<Yield<T>, Task> _producer;

        public AsyncEnumerable(Func<Yield<T>, Task> producer)
        {
            _producer = producer;
        }

        /// <summary>
        /// This stub ignores the cancellation token, so WithCancellation in ForEachAsync never
        /// reaches the producer. In the package, the producer can read the token from its Yield.
        /// </summary>
        public IAsyncEnumerator<T> GetAsyncEnumerator(CancellationToken cancellationToken = default) => new Enumerator(_producer);

        internal sealed class Enumerator : IAsyncEnumerator<T>
        {
            private readonly Func<Yield<T>, Task> _producer;
            private Task _run;
            private TaskCompletionSource<bool> _moved;
            private TaskCompletionSource _resume;
            private bool _disposed;

            public Enumerator(Func<Yield<T>, Task> producer)
            {
                _producer = producer;
            }

            public T Current { get; private set; }

            public ValueTask<bool> MoveNextAsync()
            {
                _moved = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                if (_run == null)
                    _run = RunAsync();
                else
                    _resume?.TrySetResult();
                return new ValueTask<bool>(_moved.Task);
            }

            internal Task Return(T item)
            {
                if (_disposed)
                    throw new AsyncEnumerationCanceledException();
                Current = item;
                _resume = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                _moved.TrySetResult(true);
                return _resume.Task;
            }

            private async Task RunAsync()
            {
                try
                {
                    await _producer(new Yield<T>(this)).ConfigureAwait(false);
                    _moved.TrySetResult(false);
                }
                catch (AsyncEnumerationCanceledException)
                {
                    _moved.TrySetResult(false);
                }
                catch (Exception e)
                {
                    _moved.TrySetException(e);
                }
            }

            public async ValueTask DisposeAsync()
            {
                _disposed = true;
                if (_run != null && !_run.IsCompleted)
                {
                    // The producer waits in ReturnAsync: unwind it.
                    _resume?.TrySetException(new AsyncEnumerationCanceledException());
                    await _run.ConfigureAwait(false);
                }
            }
        }
    }
}
