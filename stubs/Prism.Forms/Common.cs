// Stand-in for the Prism.Forms package (Prism 7.2): page helpers (Prism.Common) and the empty Prism.AppModel namespace.
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Common
{
    internal static class PageUtilities
    {
        public static Task OnMainThread(Func<Task> work)
        {
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(work) : work();
        }

        public static Task<T> OnMainThread<T>(Func<Task<T>> work)
        {
            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(work) : work();
        }

        // The page the user sees: the top popup, else the top modal page, else the current page inside MainPage.
        public static Page GetCurrentPage()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                return popups[popups.Count - 1];
            }
            var mainPage = Application.Current?.MainPage;
            if (mainPage == null)
            {
                return null;
            }
            var modals = mainPage.Navigation.ModalStack;
            return GetInnermostPage(modals.Count > 0 ? modals[modals.Count - 1] : mainPage);
        }

        public static Page GetInnermostPage(Page page)
        {
            switch (page)
            {
                case FlyoutPage masterDetail:
                    return GetInnermostPage(masterDetail.Detail);
                case NavigationPage navigation:
                    return GetInnermostPage(navigation.CurrentPage);
                case TabbedPage tabbed when tabbed.CurrentPage != null:
                    return GetInnermostPage(tabbed.CurrentPage);
                case CarouselPage carousel when carousel.CurrentPage != null:
                    return GetInnermostPage(carousel.CurrentPage);
                default:
                    return page;
            }
        }

        public static Page GetContainingPage(Element element)
        {
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }
            return element as Page;
        }

        public static void OnNavigatingTo(Page page, INavigationParameters parameters)
        {
            Invoke<INavigatingAware>(page, aware => aware.OnNavigatingTo(parameters));
        }

        public static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            Invoke<INavigatedAware>(page, aware => aware.OnNavigatedFrom(parameters));
        }

        public static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            Invoke<INavigatedAware>(page, aware => aware.OnNavigatedTo(parameters));
        }

        // Destroys a page, the pages it holds and their view models.
        public static void DestroyPage(Page page)
        {
            if (page == null)
            {
                return;
            }
            try
            {
                switch (page)
                {
                    case FlyoutPage masterDetail:
                        DestroyPage(masterDetail.Flyout);
                        DestroyPage(masterDetail.Detail);
                        break;
                    case NavigationPage navigation:
                        foreach (var child in navigation.Navigation.NavigationStack.Reverse().ToList())
                        {
                            DestroyPage(child);
                        }
                        break;
                    case TabbedPage tabbed:
                        foreach (var child in tabbed.Children.ToList())
                        {
                            DestroyPage(child);
                        }
                        break;
                    case CarouselPage carousel:
                        foreach (var child in carousel.Children.ToList())
                        {
                            DestroyPage(child);
                        }
                        break;
                }
                Invoke<IDestructible>(page, destructible => destructible.Destroy());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Prism: destroying " + page.GetType().Name + " failed: " + e);
            }
        }

        private static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page == null)
            {
                return;
            }
            if (page is T viewAware)
            {
                action(viewAware);
            }
            // When a page is its own binding context the action runs once, not a second time as it
            // would in Prism.
            if (page.BindingContext is T modelAware && !ReferenceEquals(page.BindingContext, page))
            {
                action(modelAware);
            }
        }
    }
}

namespace Prism.AppModel
{
    // The namespace is imported by the app; no type of it is used.
    internal static class Placeholder
    {
    }
}
