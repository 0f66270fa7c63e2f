using System.Collections.Generic;
using System.Threading.Tasks;
using Dordetro.Core.Services;
using Dordetro.Core.Services.Interfaces;
using System.Runtime.CompilerServices;
using Prism;
using System.Threading;
using Prism.Ioc;
using Prism.Unity;

namespace Dordetro.Core.Utilities.Thread
{
    /// <summary>
    /// Busy flags kept by name, with the calling member's name as the default. The flag dictionary
    /// is static, so every instance reads and writes the same flags.
    /// </summary>
    public class LongPressSingleton
    {
        /// <summary>
        /// Resolved from the Prism container when an instance is built. The container must exist
        /// before this type is first used.
        /// </summary>
        private readonly TokenService TokenService =
            new TokenService(PrismApplicationBase.Current.Container.Resolve(typeof(ILoggingService)) as ILoggingService);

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

        /// <summary>
        /// Built during type initialization, which already needs the container.
        /// </summary>
        private static readonly LongPressSingleton instance = new LongPressSingleton();
        private static Dictionary<string, LongPressSingleton> instanceDictionary = new Dictionary<string, LongPressSingleton>();
        private static Dictionary<string, bool> instanceBusyDictionary = new Dictionary<string, bool>();

        // Explicit default Constructor
        private LongPressSingleton()
        {
        }

        /// <summary>
        /// Gets the singleton instance for a member method based on the 
        /// method name or the provided string
        /// </summary>
        /// <returns>The waiting instance.</returns>
        /// <param name="name">Name.</param>
        public static LongPressSingleton getInstance([CallerMemberName] string name = null)
        {
            return GetInstanceForMember(name);
        }


        /// <summary>
        /// Names are compared case-sensitively. A null name throws from the dictionary.
        /// </summary>
        private static LongPressSingleton GetInstanceForMember(string name)
        {
            if (!instanceDictionary.ContainsKey(name))
            {
                instanceDictionary.Add(name, new LongPressSingleton());
            }

            return instanceDictionary[name];
        }

        /// <summary>
        /// Determines whether this instance is busy.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is busy; otherwise, <c>false</c>.
        /// </returns>
        /// <param name="name">Name.</param>
        public bool IsBusy([CallerMemberName] string name = null)
        {
            // A name seen for the first time is registered as not busy.
            if (!instanceBusyDictionary.ContainsKey(name))
            {
                instanceBusyDictionary.Add(name, false);
            }

            return instanceBusyDictionary[name];
        }

        /// <summary>
        /// resets the busy flag for the calling method (provided by the name explicitly)
        /// </summary>
        /// <param name="name">Name.</param>
        public void NotBusy([CallerMemberName] string name = null)
        {
            // IsBusy, MakeBusy and NotBusy each default to their own caller's name. Calls from
            // different members must therefore pass the same name explicitly to share one flag.
            instanceBusyDictionary[name] = false;
        }

        /// <summary>
        /// sets the busy flag for the calling method (provided by the name explicitly)
        /// </summary>
        /// <param name="name">Name.</param>
        public void MakeBusy([CallerMemberName] string name = null)
        {
            instanceBusyDictionary[name] = true;
        }
    }
}
