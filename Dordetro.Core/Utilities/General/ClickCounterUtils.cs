using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Prism;
using Prism.Ioc;
using Dordetro.Core.Services;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.Thread;

namespace Dordetro.Core.Utilities.General
{
    /// <summary>
    /// Per-name instance that counts clicks per anchor, so a single tap can be told apart from a
    /// burst.
    /// </summary>
    public class ClickCounterUtils
    {
        /// <summary>
        /// Resolved from the Prism container when an instance is built, including the static one
        /// below.
        /// </summary>
        private readonly TokenService TokenService =
            new TokenService(PrismApplicationBase.Current.Container.Resolve<ILoggingService>());

        Dictionary<string, int> AnchorCounterDictionary = new Dictionary<string, int>();

        private static readonly ClickCounterUtils instance = new ClickCounterUtils();
        private static Dictionary<string, ClickCounterUtils> instanceDictionary = new Dictionary<string, ClickCounterUtils>();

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



        // Explicit default Constructor
        private ClickCounterUtils()
        {
        }

        /// <summary>
        /// Gets the singleton instance for a member method based on the 
        /// method name or the provided string
        /// </summary>
        /// <returns>The waiting instance.</returns>
        /// <param name="name">Name.</param>
        public static ClickCounterUtils getInstance([CallerMemberName] string name = null)
        {
            return GetInstanceForMember(name);
        }


        private static ClickCounterUtils GetInstanceForMember(string name)
        {
            if (!instanceDictionary.ContainsKey(name))
            {
                instanceDictionary.Add(name, new ClickCounterUtils());
            }
            return instanceDictionary[name];
        }

        /// <summary>
        /// Adds a click to the counter for the provided anchor
        /// </summary>
        /// <param name="anchor">Anchor.</param>
        public void Count(string anchor)
        {
            // Count must run before ClicksCounted for the same anchor, or ClicksCounted throws
            // KeyNotFoundException.
            if (!AnchorCounterDictionary.ContainsKey(anchor))
                AnchorCounterDictionary.Add(anchor, 0);

            AnchorCounterDictionary[anchor]++;
        }

        /// <summary>
        /// Waits 300 ms and returns the click count.
        /// Probably blocks click for first click if consecutive clicks are made
        /// </summary>
        /// <returns>The counted.</returns>
        /// <param name="anchor">Anchor.</param>
        public async Task<int> ClicksCounted(string anchor)
        {
            // Only the first click of a burst waits 300 ms. It returns every click counted
            // meanwhile and resets the counter. For example, three taps within 300 ms return 3 for
            // the first and 0 for the other two.
            if (AnchorCounterDictionary[anchor] == 1)
            {
                await Task.Delay(300);
                int counted = AnchorCounterDictionary[anchor];
                AnchorCounterDictionary[anchor] = 0;
                return counted;
            }
            return 0;
        }
    }
}
