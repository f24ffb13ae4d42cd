/*
 * Runs an async body over each item of a sequence under different concurrency limits, and also
 * offers paging and async-stream helpers. The ForEachAsync overloads and ForEachAsyncDeadLockProof
 * start the work on the thread pool and finish when Task.WhenAll does. ForEachAsyncBatch runs
 * fixed-size groups one after another, and ForEachAsyncParallel bounds concurrency through
 * Parallel.ForEach. LoopAsync calls the body directly, without Task.Run.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when the sequence is not null and holds at least one item.
        /// </summary>
        public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// Starts one pool task per item with no upper limit, so all items may be in flight at
        /// once.
        /// </summary>
        public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> body)
        {
            var tasks = new List<Task>();

            await using (var enumerator = source.ToAsyncEnumerable().GetAsyncEnumerator(default))
            {
                while (await enumerator.MoveNextAsync())
                {
                    // we need to capture current item as this will change inside loop
                    var item = enumerator.Current;
                    tasks.Add(Task.Run(async () => { await body(item); }));
                }
            }

            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Partitioner splits the source into dop partitions, and one task drains each partition in
        /// turn, so at most dop bodies run at a time. For example, dop 4 over 10 items keeps four
        /// tasks busy until the source runs out. A dop below 1 makes GetPartitions throw.
        /// </summary>
        public static Task ForEachAsync<T>(this IEnumerable<T> source, int dop, Func<T, Task> body) =>
            Task.WhenAll(
                from partition in Partitioner.Create(source).GetPartitions(dop)
                select Task.Run(async () =>
                {
                    using (partition)
                        while (partition.MoveNext())
                            await body(partition.Current);
                }));

        public static async Task ForEachAsyncBatch<T>(this IEnumerable<T> source, int dop, Func<T, Task> body)
        {
            // With 10 items and dop 4, Ceiling(2.5) gives 3 batches of 4, 4 and 2 items. Each
            // batch must finish before the next one starts. The source is enumerated again for
            // Count and for each Skip.
            var numberOfBatches = (int)Math.Ceiling((double)source.Count() / dop);

            for (var i = 0; i < numberOfBatches; i++)
            {
                var items = source.Skip(i * dop).Take(dop);
                var tasks = items.Select(item => Task.Run(async () => { await body(item); }));
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// Partitions the work like the dop overload, but ConfigureAwait(false) keeps continuations
        /// off any captured synchronization context.
        /// </summary>
        public static async Task ForEachAsyncDeadLockProof<T>(this IEnumerable<T> source, int dop, Func<T, Task> body) =>
            await Task.WhenAll(
                      from partition in Partitioner.Create(source).GetPartitions(dop)
                      select Task.Run(async () =>
                      {
                          using (partition)
                              while (partition.MoveNext())
                                  await body(partition.Current).ConfigureAwait(continueOnCapturedContext: false);
                      })).ConfigureAwait(continueOnCapturedContext: false);

        /// <summary>
        /// The returned task completes once every item has been processed and surfaces any
        /// failure of the body.
        /// </summary>
        public static Task ForEachAsyncParallel<T>(this IEnumerable<T> source, Func<T, Task> body)
        {
            var task = Task.Run(() =>
            {
                // Allows up to ten times the processor count of bodies at once, and each body
                // blocks a pool thread while it waits.
                var options = new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount * 10 };
                // Parallel.ForEach does not await async lambdas, so each body is waited on
                // synchronously.
                Parallel.ForEach(source, options, (currentItem) => { body(currentItem).GetAwaiter().GetResult(); });
            });

            return task;
        }

        /// <summary>
        /// Each body runs on the calling thread up to its first await, with no concurrency limit.
        /// LoopAsyncResult returns results in source order, not in completion order.
        /// </summary>
        public static Task LoopAsync<T>(this IEnumerable<T> list, Func<T, Task> function) => Task.WhenAll(list.Select(function));
        public static async Task<IEnumerable<TOut>> LoopAsyncResult<TIn, TOut>(this IEnumerable<TIn> list, Func<TIn, Task<TOut>> function)
        {
            var loopResult = await Task.WhenAll(list.Select(function));
            return loopResult.ToList().AsEnumerable();
        }

        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> array, int size)
        {
            // Comparing against the float quotient rounds the page count up: 10 items with size 4
            // give 2.5, so there are pages 0, 1 and 2 holding 4, 4 and 2 items. Each page is a
            // lazy Skip/Take view over the source.
            for (var i = 0; i < (float)array.Count() / size; i++)
                yield return array.Skip(i * size).Take(size);
        }

        /// <summary>
        /// Yields the items synchronously and only adapts the sequence to IAsyncEnumerable, as the
        /// first ForEachAsync requires.
        /// </summary>
        public static async IAsyncEnumerable<T> ToAsyncEnumerable<T>(this IEnumerable<T> source)
        {
            foreach (T item in source)
            {
                yield return item;
            }
        }
    }
}
