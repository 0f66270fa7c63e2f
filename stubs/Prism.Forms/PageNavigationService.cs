// Stand-in for the Prism.Forms and Prism.Plugin.Popups packages (Prism 7.2): navigation by registered page name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    // "/A?x=1" replaces MainPage (and destroys the old pages); "A/B" builds a chain; a relative name is pushed onto the
    // NavigationPage of the bound page, onto the Detail of its MasterDetailPage, as a popup, or else modally.
    public class PageNavigationService : INavigationService
    {
        private static INavigationParameters popupBackParameters;
        private static bool popupLifecycleSuppressed;

        private readonly IContainerExtension container;

        static PageNavigationService()
        {
            PopupNavigation.Instance.Popped += OnPopupPopped;
        }

        public PageNavigationService(IContainerExtension container)
        {
            this.container = container;
        }

        // The page whose view model holds this service; null for the application's own service.
        public Page Page { get; set; }

        public Task<INavigationResult> NavigateAsync(string name)
        {
            return NavigateAsync(name, null);
        }

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            return PageUtilities.OnMainThread(() => Run(() => Navigate(name, parameters)));
        }

        public Task<INavigationResult> NavigateAsync(Uri uri)
        {
            return NavigateAsync(uri, null);
        }

        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters)
        {
            return NavigateAsync(uri.IsAbsoluteUri ? uri.PathAndQuery : uri.OriginalString, parameters);
        }

        public Task<INavigationResult> GoBackAsync()
        {
            return GoBackAsync(null);
        }

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            return PageUtilities.OnMainThread(() => Run(() => GoBack(parameters ?? new NavigationParameters())));
        }

        public Task<INavigationResult> GoBackToRootAsync()
        {
            return PageUtilities.OnMainThread(() => Run(GoBackToRoot));
        }

        private async Task Navigate(string path, INavigationParameters parameters)
        {
            var segments = (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0)
            {
                throw new ArgumentException("Empty navigation path", nameof(path));
            }
            var absolute = path.StartsWith("/");
            var previous = absolute ? PageUtilities.GetCurrentPage() : Page ?? PageUtilities.GetCurrentPage();

            var created = new List<KeyValuePair<Page, INavigationParameters>>();
            foreach (var segment in segments)
            {
                var query = segment.IndexOf('?');
                var segmentParameters = new NavigationParameters(query < 0 ? null : segment.Substring(query + 1));
                foreach (var parameter in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
                {
                    segmentParameters.Add(parameter.Key, parameter.Value);
                }
                var page = CreatePage(query < 0 ? segment : segment.Substring(0, query));
                PageUtilities.OnNavigatingTo(page, segmentParameters);
                created.Add(new KeyValuePair<Page, INavigationParameters>(page, segmentParameters));
            }

            var removed = new List<Page>();
            var from = previous;
            for (var i = 0; i < created.Count; i++)
            {
                var page = created[i].Key;
                if (absolute && i == 0)
                {
                    removed.AddRange(await ClearApplication());
                    Application.Current.MainPage = page;
                }
                else
                {
                    await Show(from, page, removed);
                }
                from = page;
            }

            PageUtilities.OnNavigatedFrom(previous, parameters ?? new NavigationParameters());
            foreach (var entry in created)
            {
                PageUtilities.OnNavigatedTo(entry.Key, entry.Value);
            }
            foreach (var page in removed)
            {
                PageUtilities.DestroyPage(page);
            }
        }

        private Page CreatePage(string name)
        {
            if (!container.IsRegistered(typeof(object), name))
            {
                throw new InvalidOperationException("No page is registered for navigation under the name '" + name + "'");
            }
            // This method returns the page exactly as the container resolves it. Prism, at this
            // step, also sets AutowireViewModel to true on any page that leaves it unset.
            return container.Resolve(typeof(object), name) as Page
                ?? throw new InvalidOperationException("'" + name + "' is not registered as a Page");
        }

        private static async Task Show(Page from, Page page, List<Page> removed)
        {
            if (page is PopupPage popup)
            {
                await PopupNavigation.Instance.PushAsync(popup);
                return;
            }
            var application = Application.Current ?? throw new InvalidOperationException("No application is running");
            if (application.MainPage == null)
            {
                application.MainPage = page;
                return;
            }
            var navigation = from as NavigationPage ?? from?.Parent as NavigationPage;
            if (navigation != null)
            {
                await navigation.PushAsync(page);
                return;
            }
            var masterDetail = from as FlyoutPage;
            if (masterDetail == null && from?.Parent is FlyoutPage parent && parent.Flyout == from)
            {
                masterDetail = parent;
            }
            if (masterDetail != null)
            {
                if (masterDetail.Detail is NavigationPage detailNavigation && !(page is NavigationPage))
                {
                    await detailNavigation.PushAsync(page);
                }
                else
                {
                    removed.Add(masterDetail.Detail);
                    masterDetail.Detail = page;
                }
                masterDetail.IsPresented = false;
                return;
            }
            await application.MainPage.Navigation.PushModalAsync(page);
        }

        // Closes popups and modal pages and returns every page that the new MainPage replaces.
        private static async Task<List<Page>> ClearApplication()
        {
            var removed = new List<Page>();
            var popups = PopupNavigation.Instance.PopupStack.Reverse().ToList();
            if (popups.Count > 0)
            {
                popupLifecycleSuppressed = true;
                try
                {
                    await PopupNavigation.Instance.PopAllAsync(false);
                }
                finally
                {
                    popupLifecycleSuppressed = false;
                }
                removed.AddRange(popups);
            }
            var mainPage = Application.Current?.MainPage;
            if (mainPage != null)
            {
                var modals = mainPage.Navigation.ModalStack.Reverse().ToList();
                foreach (var modal in modals)
                {
                    await mainPage.Navigation.PopModalAsync(false);
                }
                removed.AddRange(modals);
                removed.Add(mainPage);
            }
            return removed;
        }

        private async Task GoBack(INavigationParameters parameters)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                // The lifecycle calls are made by OnPopupPopped, with these parameters.
                popupBackParameters = parameters;
                await PopupNavigation.Instance.PopAsync();
                return;
            }
            var page = Page ?? PageUtilities.GetCurrentPage();
            var navigation = page as NavigationPage ?? page?.Parent as NavigationPage;
            var mainPage = Application.Current?.MainPage;
            Page removed;
            Page revealed;
            if (navigation != null && navigation.Navigation.NavigationStack.Count > 1)
            {
                removed = navigation.CurrentPage;
                await navigation.PopAsync();
                revealed = PageUtilities.GetInnermostPage(navigation.CurrentPage);
            }
            else if (mainPage != null && mainPage.Navigation.ModalStack.Count > 0)
            {
                removed = mainPage.Navigation.ModalStack.Last();
                await mainPage.Navigation.PopModalAsync();
                revealed = PageUtilities.GetCurrentPage();
            }
            else
            {
                throw new InvalidOperationException("There is no page to go back to");
            }
            PageUtilities.OnNavigatedFrom(removed, parameters);
            PageUtilities.OnNavigatedTo(revealed, parameters);
            PageUtilities.DestroyPage(removed);
        }

        private async Task GoBackToRoot()
        {
            var page = Page ?? PageUtilities.GetCurrentPage();
            var navigation = page as NavigationPage ?? page?.Parent as NavigationPage
                ?? throw new InvalidOperationException("GoBackToRootAsync needs a page inside a NavigationPage");
            var removed = navigation.Navigation.NavigationStack.Skip(1).Reverse().ToList();
            if (removed.Count == 0)
            {
                return;
            }
            await navigation.PopToRootAsync();
            var parameters = new NavigationParameters();
            foreach (var child in removed)
            {
                PageUtilities.OnNavigatedFrom(child, parameters);
            }
            PageUtilities.OnNavigatedTo(PageUtilities.GetInnermostPage(navigation.CurrentPage), parameters);
            foreach (var child in removed)
            {
                PageUtilities.DestroyPage(child);
            }
        }

        // A popup closed by GoBackAsync or directly through PopupNavigation is a back navigation.
        private static void OnPopupPopped(object sender, PopupNavigationEventArgs e)
        {
            if (popupLifecycleSuppressed)
            {
                return;
            }
            var parameters = popupBackParameters ?? new NavigationParameters();
            popupBackParameters = null;
            try
            {
                PageUtilities.OnNavigatedFrom(e.Page, parameters);
                PageUtilities.OnNavigatedTo(PageUtilities.GetCurrentPage(), parameters);
                PageUtilities.DestroyPage(e.Page);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("Prism: closing popup " + e.Page.GetType().Name + " failed: " + exception);
            }
        }

        private static async Task<INavigationResult> Run(Func<Task> work)
        {
            try
            {
                await work();
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Prism navigation failed: " + e);
                return new NavigationResult { Success = false, Exception = e };
            }
        }
    }
}
