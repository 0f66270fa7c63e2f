/*
 * Serializes async work per string key. getInstance returns one shared helper per key.
 * WaitToContinue enqueues a completion source and returns its task, and Dispose dequeues the
 * finished entry and signals the next one. Each caller must await WaitToContinue and then dispose
 * exactly once, as a using block does, or later waiters never get signaled. Each task's result
 * tells whether its cancellation token was still uncancelled at the moment it was signaled.
 */
using Prism;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Dordetro.Core.Services;
using Dordetro.Core.Services.Interfaces;

namespace Dordetro.Core.Utilities.Thread
{
    /// <summary>
    /// The idea here is to have a class who ensures only one thread is running at any given time
    /// Most perfect when writing to the database.
    /// </summary>
    public class SingleThreadHelper:IDisposable
    {
        /// <summary>
        /// Every helper instance builds its own TokenService with a logger taken from the Prism
        /// container, so the Prism application and its container must exist before the first helper
        /// is created.
        /// </summary>
        private readonly TokenService TokenService =
            new TokenService(PrismApplicationBase.Current.Container.Resolve(typeof(ILoggingService)) as ILoggingService);

        /// <summary>
        /// Holds the runs in order. The head is the run currently allowed to proceed, and it stays
        /// queued until Dispose removes it.
        /// </summary>
        Queue<CancellableTaskCompletionSource<bool>> waitingItems = new Queue<CancellableTaskCompletionSource<bool>>();

        private class CancellableTaskCompletionSource<T> : TaskCompletionSource<T>
        {
            private readonly CancellationToken Token;

            public CancellableTaskCompletionSource(CancellationToken token)
            {
                Token = token;
            }

            public bool IsCancelled()
            {
                return Token.IsCancellationRequested;
            }
        }

        private static readonly SingleThreadHelper instance = new SingleThreadHelper();
        private static Dictionary<string, SingleThreadHelper> instanceDictionary = new Dictionary<string, SingleThreadHelper>();

        // Explicit default Constructor
        private SingleThreadHelper()
        {
        }

        /// <summary>
        /// Gets the singleton instance for a member method based on the 
        /// method name or the provided string
        /// </summary>
        /// <returns>The waiting instance.</returns>
        /// <param name="name">Name.</param>
        public static SingleThreadHelper getInstance([CallerMemberName] string name = null)
        {
            return GetInstanceForMember(name);
        }


        private static SingleThreadHelper GetInstanceForMember(string name)
        {
            // The lock keeps concurrent first calls for one key from creating two helpers.
            lock (instanceDictionary)
            {
                if (!instanceDictionary.ContainsKey(name))
                {
                    instanceDictionary.Add(name, new SingleThreadHelper());
                }
                return instanceDictionary[name];
            }
        }

        public Task<bool> WaitToContinue([CallerMemberName] string name = null)
        {
            // The token comes from TokenService under the caller's name and is checked only when
            // this entry is signaled.
            var tcs = new CancellableTaskCompletionSource<bool>(TokenService.CancelAndRecreateTokenSource(name).Token);

            lock (waitingItems)
            {
                // An empty queue means nothing is running, so this run is signaled at once. It is
                // still enqueued below so that its Dispose has an entry to remove.
                if (waitingItems.Count == 0)
                {
                    //signaled right away
                    tcs.SetResult(!tcs.IsCancelled());
                }

                // For example, A arrives at an empty queue, is signaled and the queue is [A]. B
                // then arrives and waits, and the queue is [A, B]. When A disposes, A is dequeued
                // and B is signaled.
                waitingItems.Enqueue(tcs);
            }
            return tcs.Task;
        }

        public void Dispose()
        {
            CancellableTaskCompletionSource<bool> next = null;
            lock (waitingItems)
            {
                if (waitingItems.Count > 0)
                {
                    // Removes the entry of the run that just finished.
                    waitingItems.Dequeue();
                }

                if (waitingItems.Count > 0)
                {
                    // Peek rather than Dequeue, so the next run stays at the head while it
                    // executes.
                    next = waitingItems.Peek();
                }
            }

            if (next != null)
            {
                // Signaling outside the lock means continuations that run synchronously on
                // SetResult do not execute while the queue lock is held.
                next.SetResult(!next.IsCancelled());
            }
        }
    }
}
