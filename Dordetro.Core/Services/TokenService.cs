/*
 * Hands out one CancellationTokenSource per key, creating it on demand and keeping it in a
 * dictionary until it is destroyed. Every key parameter is filled by [CallerMemberName], so a call
 * with no argument uses the calling member's name; for example, a method LoadItems calling
 * GetTokenSource() gets the source stored under "LoadItems".
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Prism.Mvvm;
using Dordetro.Core.Services.Interfaces;

namespace Dordetro.Core.Services
{
    public class TokenService : BindableBase,ITokenService
    {
        readonly Dictionary<object, CancellationTokenSource> TokenSourceDictionary;

        readonly ILoggingService LoggingService;

        public TokenService(ILoggingService loggingService)
        {
            LoggingService = loggingService;
            TokenSourceDictionary = new Dictionary<object, CancellationTokenSource>();
        }
        public void CancelTokenSource([CallerMemberName] object key = null)
        {
            // A missing key is a no-op. A cancelled source stays registered, so a later
            // GetTokenSource returns that same cancelled source.
            if (TokenSourceDictionary.ContainsKey(key))
            {
                TokenSourceDictionary[key].Cancel();
            }

        }

        /// <summary>
        /// Removes the entry without cancelling or disposing the source.
        /// </summary>
        public void DestroyTokenSource([CallerMemberName] object key = null)
        {
            if (TokenSourceDictionary.ContainsKey(key))
            {
                TokenSourceDictionary.Remove(key);
            }
        }

        public void DestroyAllTokens()
        {
            // Entries are dropped without being cancelled, so tokens already handed out are not
            // cancelled by this.
            TokenSourceDictionary.Clear();
        }

        public bool HasTokenSource([CallerMemberName] object key = null)
        {
            return TokenSourceDictionary.ContainsKey(key);
        }

        public CancellationTokenSource GetTokenSource([CallerMemberName] object key = null)
        {
            // A missing key creates and stores a new source, so a non-null key always gets a
            // source back.
            if (!TokenSourceDictionary.ContainsKey(key))
            {
                RegisterTokenSource(key);
            }

            return TokenSourceDictionary[key];
        }

        public void CancelAndDestroyTokenSource([CallerMemberName] object key = null)
        {
            if (HasTokenSource(key))
            {
                // If Cancel throws, for example from a registered callback, DestroyTokenSource is
                // skipped and the entry stays in place.
                try
                {
                    GetTokenSource(key).Cancel();
                    DestroyTokenSource(key);
                }
                catch (System.Exception e)
                {
                    LoggingService.LogException(e, "Failed to cancel and destroy token source");
                }
            }
        }

        public CancellationTokenSource CancelAndRecreateTokenSource([CallerMemberName] object key = null)
        {
            // The key is passed through explicitly, because letting the inner calls default it
            // would make the key "CancelAndRecreateTokenSource". The source returned is a new one
            // unless Cancel threw.
            CancelAndDestroyTokenSource(key);
            return GetTokenSource(key);
        }

        public void RegisterTokenSource([CallerMemberName] object key = null)
        {
            if (!TokenSourceDictionary.ContainsKey(key))
            {
                TokenSourceDictionary.Add(key, new CancellationTokenSource());
            }
        }
    }
}
