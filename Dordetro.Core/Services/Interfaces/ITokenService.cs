/*
 * Keeps cancellation token sources by key. Through [CallerMemberName], the key defaults to the
 * calling member's name, giving each method its own source.
 */
using System.Runtime.CompilerServices;
using System.Threading;

namespace Dordetro.Core.Services.Interfaces
{
    public interface ITokenService
    {
        void DestroyTokenSource([CallerMemberName] object key = null);
        CancellationTokenSource GetTokenSource([CallerMemberName] object key = null);
        CancellationTokenSource CancelAndRecreateTokenSource([CallerMemberName] object key = null);
        void DestroyAllTokens();
    }
}
