/*
 * Prism commands whose runs are serialized through SingleThreadHelper. Each run waits behind
 * earlier runs that share its key, the delegate's hash code. Disposing the helper when the run
 * ends releases the next run in line.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Xamarin.Forms;

namespace Dordetro.Core.Utilities.Thread
{
    public class SingleThreadDelegateCommand : DelegateCommand
    { 
        public SingleThreadDelegateCommand(Func<Task> function, bool noCancel = false)
            : base(async () => { await WrappedCommand(function, noCancel); })
        {
            
        }

        public static async Task WrappedCommand(Func<Task> function, bool noCancel)
        {
            // The key is the delegate's hash code, so two commands share a queue only when their
            // delegates hash alike.
            string guid = function.GetHashCode().ToString();
            using (SingleThreadHelper helper = SingleThreadHelper.getInstance(guid))
            {
                bool stillTicking = await helper.WaitToContinue(guid);
                // WaitToContinue yields false if this run's token was cancelled by the time its
                // turn came. In that case the function is skipped, unless noCancel is set.
                if (noCancel || stillTicking)
                {
                    await function.Invoke();
                }
            }
        }
    }

    public class SingleThreadDelegateCommand<T> : DelegateCommand<T>
    {
        public SingleThreadDelegateCommand(Func<T, Task> function)
            : base(async (p) => { await WrappedCommand(function, p); })
        {

        }

        public static async Task WrappedCommand(Func<T, Task> function, T p)
        {
            string guid = function.GetHashCode().ToString();
            using (SingleThreadHelper helper = SingleThreadHelper.getInstance(guid))
            {
                // This form ignores the result, so the function always runs once its turn comes.
                await helper.WaitToContinue(guid);
                await function.Invoke(p);
            } 
        }
    }
}
