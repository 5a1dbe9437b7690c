// Stands in for Dasync.Collections (AsyncEnumerator package): ToAsyncEnumerable and
// ParallelForEachAsync. At most maxDegreeOfParallelism items run at once. As in the package, a
// failing item stops the loop from starting more, the running ones are awaited, and the failures
// are thrown together in an AggregateException; a cancelled token stops it the same way and
// throws OperationCanceledException.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dasync.Collections
{
    public static class ParallelForEachExtensions
    {
        public static async IAsyncEnumerable<T> ToAsyncEnumerable<T>(this IEnumerable<T> enumerable)
        {
            foreach (var item in enumerable)
            {
                yield return item;
            }
        }

        public static Task ParallelForEachAsync<T>(this IEnumerable<T> collection, Func<T, Task> asyncItemAction, int maxDegreeOfParallelism, CancellationToken cancellationToken)
        {
            return collection.ToAsyncEnumerable().ParallelForEachAsync(asyncItemAction, maxDegreeOfParallelism, cancellationToken);
        }

        public static async Task ParallelForEachAsync<T>(this IAsyncEnumerable<T> collection, Func<T, Task> asyncItemAction, int maxDegreeOfParallelism, CancellationToken cancellationToken)
        {
            if (maxDegreeOfParallelism < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            }

            var slots = new SemaphoreSlim(maxDegreeOfParallelism);
            var running = new List<Task>();
            var failures = new List<Exception>();

            await foreach (var item in collection.WithCancellation(cancellationToken))
            {
                try
                {
                    await slots.WaitAsync(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                lock (failures)
                {
                    if (failures.Count > 0)
                    {
                        slots.Release();
                        break;
                    }
                }
                running.Add(Run(item));
            }

            // Run catches every failure, so this waits without throwing.
            await Task.WhenAll(running);

            if (failures.Count > 0)
            {
                throw new AggregateException(failures);
            }
            cancellationToken.ThrowIfCancellationRequested();

            async Task Run(T item)
            {
                try
                {
                    await asyncItemAction(item);
                }
                catch (Exception ex)
                {
                    lock (failures)
                    {
                        failures.Add(ex);
                    }
                }
                finally
                {
                    slots.Release();
                }
            }
        }
    }
}
