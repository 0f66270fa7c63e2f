/*
 * View model for the page that handles unregistering a device's user. On navigation it reads an
 * optional profile and error, shows the error if there is one, and notifies the application. It
 * then removes the profile and either goes to the authentication page or logs in as the most
 * recently used remaining profile. Without a profile it only shows the error, if any, and
 * navigates away. Every navigation is posted with Device.BeginInvokeOnMainThread, so
 * PerformUnregistration returns before navigation finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Navigation;
using Prism.Services;
using Dordetro.Core.Services.Interfaces;
using Device = Xamarin.Forms.Device;
using Prism.Events;
using Prism.Mvvm;
using Realms;
using Dordetro.Core.Services;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Utilities.General;
using Xamarin.Forms;

namespace Dordetro.Core.ViewModels
{
    public class UnregistrationPageViewModel : BindableBase, INavigationAware
    {
        private readonly IPageDialogService PageDialogService;
        private readonly INavigationService NavigationService;
        private readonly IEventAggregator EventAggregator;
        private readonly IUserService UserService;
        private readonly INetworkService NetworkService;
        public readonly Realm Realm;
        private IList<UserProfile> Profiles { get; set; }

        public UnregistrationPageViewModel(IUserService userService, INavigationService navigationService,
            IPageDialogService pageDialogService, IEventAggregator eventAggregator, INetworkService networkService)
        {
            PageDialogService = pageDialogService;
            NavigationService = navigationService;
            EventAggregator = eventAggregator;
            UserService = userService;
            NetworkService = networkService;

            // Snapshot taken at construction. GetProfileForID searches this list, not the live
            // service, until the list is reloaded after a removal.
            Profiles = UserService.AllUsers.ToList();
        }


        /// <summary>
        /// Performs the device unregistration.
        /// </summary>
        /// <returns>The device unregistration.</returns>
        /// <param name="userProfile">User profile.</param>
        private async Task PerformUnregistration(UserProfile userProfile, string error = null)
        {
            if (userProfile == null)
            {
                // Without a profile, an error leads to the authentication page after the alert,
                // while no error means returning to the application's base path.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    await PageDialogService.DisplayAlertAsync("Error", error, "Ok");

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await NavigationService.NavigateAsync("AuthenticationPage");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The leading slash makes this an absolute Prism navigation, which
                        // replaces the navigation stack instead of pushing onto it.
                        await NavigationService.NavigateAsync("/" + ((DordetroPrismApplication) Application.Current).ApplicationBasePath);
                    });
                }

                return;
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                await PageDialogService.DisplayAlertAsync("Error", error, "Ok");
            }

            // The application hook runs before the profile is removed, so it still receives a
            // registered profile.
            await ((DordetroPrismApplication)Application.Current).OnDeviceUnregistration(userProfile);

            await Task.Run(() =>
            {
                // Blocks a thread-pool thread until more than 5000 ms have passed since
                // UserService.LastUserAccess. The removal below therefore waits for a quiet period
                // after the last access, and the wait lasts as long as accesses keep updating that
                // time.
                SpinWait.SpinUntil(() => DateTime.Now.Subtract(UserService.LastUserAccess).TotalMilliseconds > 5000);
            });

            UserService.RemoveProfile(userProfile);
            // Clears the current user so nothing still refers to the removed profile.
            UserService.CurrentUser = null;

            // Sorted by descending LastLogin, so index 0 is the most recently logged-in remaining
            // profile.
            Profiles = UserService.AllUsers.OrderByDescending(f => f.LastLogin).ToList();

            //Ordered by login
            if (Profiles.Count == 0)
            {
                await Task.Delay(2000);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.NavigateAsync("AuthenticationPage");
                });
            }
            else
            {
                UserProfile lastProfile = Profiles[0];

                // Only a successful login leads to the registration check. A failed login shows an
                // alert and returns to the base path.
                if (UserService.AttemptToLogin(lastProfile, false))
                {
                    await Task.Delay(2000);

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The registration check runs inside the main-thread callback. Only an
                        // explicit No sends the user to authentication; any other status goes to
                        // the base path.
                        UserUtils.UserRegistered status = await NetworkService.IsUserRegistered(lastProfile);
                        if (status == UserUtils.UserRegistered.No)
                        {
                            await NavigationService.NavigateAsync("AuthenticationPage");
                        }
                        else
                        {
                            await NavigationService.NavigateAsync("/" + ((DordetroPrismApplication)Application.Current).ApplicationBasePath);
                        }
                    });
                }
                else
                {
                    await PageDialogService.DisplayAlertAsync("Error",
                        "Failed to login as " + lastProfile?.Name, "Ok");

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await NavigationService.NavigateAsync("/" + ((DordetroPrismApplication)Application.Current).ApplicationBasePath);
                    });
                }
            }
        }

        /// <summary>
        /// Linear search by DeviceID over the Profiles snapshot, returning the first match or null.
        /// deviceId must not be null, since Equals is called on it.
        /// </summary>
        private UserProfile GetProfileForID(string deviceId)
        {
            foreach (UserProfile profile in Profiles)
            {
                if (!deviceId.Equals(profile.DeviceID))
                    continue;

                return profile;
            }

            return null;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// async void, so an exception from PerformUnregistration is raised on the synchronization
        /// context instead of being returned to the navigation caller. A "profile" value that is
        /// not a UserProfile becomes null and takes the no-profile path.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            string error = parameters["error"] as string;
            await PerformUnregistration(parameters["profile"] as UserProfile, error);
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }
    }
}
