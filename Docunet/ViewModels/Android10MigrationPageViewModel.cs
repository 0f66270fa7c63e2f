/*
 * Runs a one-time data migration screen. The constructor shows an intro for one second, switches
 * to the progress view, awaits the update service's migration, rescans users, attempts a login and
 * then navigates to the main page. Progress and message events from the service are posted to the
 * main thread and stored in bindable properties, and Destroy detaches those handlers.
 */
using Docunet.Services;
using Dordetro.Core.Services.Interfaces;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using Dordetro.Core.Model.AppData;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Docunet.ViewModels
{
    public class Android10MigrationPageViewModel : BindableBase, IDestructible
    {
        private readonly IAndroid10UpdateService android10UpdateService;
        /// <summary>
        /// Nothing in this class changes the label after construction; only a binding or external
        /// setter could.
        /// </summary>
        private string migrationProgressLabel = "Migrating data, please wait...";
        private string migrationProgressMessage = string.Empty;
        private float migrationProgressPercent = 0;
        private bool importingData = false;
        private bool showMigrationIntro = false;

        public Android10MigrationPageViewModel(INavigationService navigationService, IUserService userService, IAndroid10UpdateService android10UpdateService)
        {
            this.android10UpdateService = android10UpdateService;
            // Subscribed before MigrateData is called so its reports reach the bindings from the
            // start; Destroy must remove both handlers.
            this.android10UpdateService.UpdateMessage += Android10UpdateService_UpdateMessage;
            this.android10UpdateService.UpdateProgress += Android10UpdateService_UpdateProgress;
            // The sequence is queued, not awaited, so the constructor returns before migration
            // finishes and an exception from MigrateData does not reach whoever created the view
            // model.
            Device.BeginInvokeOnMainThread(async () =>
            {
                {
                    ShowMigrationIntro = true;
                    await Task.Delay(1000);
                    ShowMigrationIntro = false;
                    ImportingData = true;
                    await Task.Delay(10);
                    MigrationProgressPercent = 0;
                    MigrationProgressMessage = string.Empty;
                    await this.android10UpdateService.MigrateData();
                    userService.ScanForUsers();
                    userService.AttemptToLogin(null);
                    var parameters = new Prism.Navigation.NavigationParameters
                    {
                        { "user", "CheckStatus" }
                    };
                    // In Prism the leading slash makes this an absolute navigation that replaces
                    // the stack, so the migration page cannot be navigated back to.
                    await navigationService.NavigateAsync("/MainPage", parameters);

                }
            });
        }

        public bool ShowMigrationIntro
        {
            get => showMigrationIntro;
            set => SetProperty(ref showMigrationIntro, value);
        }

        public string MigrationProgressLabel
        {
            get => migrationProgressLabel;
            set => SetProperty(ref migrationProgressLabel, value);
        }

        public string MigrationProgressMessage
        {
            get => migrationProgressMessage;
            set => SetProperty(ref migrationProgressMessage, value);
        }

        public bool ImportingData
        {
            get => importingData;
            set => SetProperty(ref importingData, value);
        }

        public float MigrationProgressPercent
        {
            get => migrationProgressPercent;
            set => SetProperty(ref migrationProgressPercent, value);
        }

        /// <summary>
        /// Prism calls this when the page is destroyed; unsubscribing stops the service's events
        /// from keeping this view model referenced.
        /// </summary>
        public void Destroy()
        {
            android10UpdateService.UpdateMessage -= Android10UpdateService_UpdateMessage;
            android10UpdateService.UpdateProgress -= Android10UpdateService_UpdateProgress;
        }

        private void Android10UpdateService_UpdateProgress(object sender, float e)
        {
            // The event may be raised off the UI thread, so the assignment is posted to the main
            // thread where binding updates belong.
            MainThread.BeginInvokeOnMainThread(() => MigrationProgressPercent = e);
        }

        private void Android10UpdateService_UpdateMessage(object sender, string e)
        {
            MainThread.BeginInvokeOnMainThread(() => MigrationProgressMessage = e);
        }
    }
}
