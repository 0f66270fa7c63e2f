// Stand-in for the Rg.Plugins.Popup package: the popup stack, kept above Application.Current's pages, on the main thread.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // The namespace is imported by the app; no extension of it is used.
    internal static class Placeholder
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(async () =>
            {
                if (stack.Contains(page))
                {
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                }
                page.Parent = Application.Current;
                stack.Add(page);
                page.SendAppearing();
                Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
                await page.AppearingAnimationEndAsync();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                if (stack.Count == 0)
                {
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                }
                Remove(stack[stack.Count - 1], animate);
                return Task.CompletedTask;
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                if (stack.Count == 0)
                {
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                }
                while (stack.Count > 0)
                {
                    Remove(stack[stack.Count - 1], animate);
                }
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// In this stub a popped page is only dropped from the list, sent Disappearing and reported
        /// through Popped, with no disappearing animation whatever animate says; the library plays
        /// the page's animation first when animate is true and the page has animation enabled.
        /// </summary>
        private void Remove(PopupPage page, bool animate)
        {
            stack.Remove(page);
            page.SendDisappearing();
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }

        private static Task OnMainThread(Func<Task> work)
        {
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(work) : work();
        }
    }
}
