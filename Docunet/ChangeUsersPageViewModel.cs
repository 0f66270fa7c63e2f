/*
 * Acts as a transition screen that picks the next page on its own, without user input. About 1.2
 * seconds after construction it chooses a destination from the user service. If there is a current
 * user who is unregistered, or there are no users at all, it pushes the authentication page.
 * Otherwise it resets the navigation stack to MainPage and passes a "uwp" flag. The navigation
 * callbacks are empty, so none of this depends on navigation parameters.
 */
using Newtonsoft.Json.Linq;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities;
using Dordetro.Core.Utilities.General;
using Xamarin.Essentials;
using Xamarin.Forms;
using PrismApp = Prism.PrismApplicationBase;

namespace Docunet
{
    public class ChangeUsersPageViewModel : BindableBase, INavigationAware
    {
        private readonly IPageDialogService pageDialogService;
        private readonly INavigationService navigationService;
        private readonly IUserService userService;
        private readonly IEventAggregator eventAggregator;

        public ChangeUsersPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IUserService userService, IEventAggregator eventAggregator)
        {
            this.pageDialogService = pageDialogService;
            this.navigationService = navigationService;
            this.userService = userService;
            this.eventAggregator = eventAggregator;

            // This is not awaited, so the constructor returns before the delay and navigation run.
            WaitAndLoadNextPage();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        private async void WaitAndLoadNextPage()
        {
            // The 1200 ms wait keeps this page on screen at least that long before navigating
            // away.
            await Task.Delay(1200);

            NavigationParameters params1 = new NavigationParameters();
            // bool.ToString gives "True" or "False", so the receiving page gets a string, not a
            // bool.
            params1.Add("uwp", (Device.RuntimePlatform == Device.UWP).ToString());

            string applicationBasePath = "MainPage";

            if (userService.CurrentUser != null)
            {
                // The registration check is asked of the running App instance rather than of the
                // user service.
                var regType = await ((App)App.Current).IsUserRegistered(userService.CurrentUser);

                if (regType == UserUtils.UserRegistered.Unregistered)
                {
                    // Without a leading slash this is relative navigation, pushing the
                    // authentication page onto the current stack.
                    await navigationService.NavigateAsync($"{nameof(Dordetro.Core.Views.AuthenticationPage)}");
                }
                else
                {
                    // The leading slash makes this absolute navigation, so MainPage replaces the
                    // whole stack as its root.
                    await navigationService.NavigateAsync($"/{applicationBasePath}", params1);
                }
            }
            else
            {
                // With no current user, an empty user list sends the user to authentication. Any
                // stored user leads to MainPage even though none is selected.
                if (userService.AllUsers.Count() == 0)
                {
                    await navigationService.NavigateAsync($"{nameof(Dordetro.Core.Views.AuthenticationPage)}");
                }
                else
                {
                    await navigationService.NavigateAsync($"/{applicationBasePath}", params1);
                }
            }

        }
    }
}
