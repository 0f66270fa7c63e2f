/*
 * Runs the table migration as soon as the view model is created and shows its progress. The view
 * model passes itself to the migration service as the IMigrationReporter, which drives the Message
 * and Progress callbacks. The constructor queues the whole flow on the main thread: the intro is
 * shown for one second, then the progress view. After the migration finishes, users are rescanned,
 * a login is attempted, and the app navigates to the main page with user = "CheckStatus" so the
 * licence check runs there.
 */
using System;
using System.Threading.Tasks;
using Docunet.Model.AppData;
using Docunet.Services;
using Prism.Mvvm;
using Prism.Navigation;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Forms;

namespace Docunet.ViewModels
{
    public class MigrationPageViewModel : BindableBase, IMigrationReporter
    {
        private readonly IMigrationService migrationService;
        private bool showMigrationIntro;
        private bool showMigrationProgress;
        private float migrationProgressPercent;
        private string migrationProgressLabel = "Migrating data, please wait...";
        private string migrationProgressMessage = string.Empty;

        public MigrationPageViewModel(
            INavigationService navigationService,
            IUserService userService,
            IMigrationService migrationService)
        {
            this.migrationService = migrationService;

            // Because this runs in a queued callback, the constructor returns before the migration
            // starts.
            Device.BeginInvokeOnMainThread(async () =>
            {
                ShowMigrationIntro = true;
                ShowMigrationProgress = false;
                await Task.Delay(1000);
                ShowMigrationIntro = false;
                ShowMigrationProgress = true;
                MigrationProgressPercent = 0;
                MigrationProgressMessage = string.Empty;

                // Users are rescanned and a login is attempted only after the migration completes,
                // since MigrateTables is awaited first.
                await this.migrationService.MigrateTables(this);
                userService.ScanForUsers();
                userService.AttemptToLogin(null);

                var navParams = new NavigationParameters
                {
                    { "user", "CheckStatus" }
                };

                await navigationService.NavigateAsync("/MainPage", navParams);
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

        public bool ShowMigrationProgress
        {
            get => showMigrationProgress;
            set => SetProperty(ref showMigrationProgress, value);
        }

        public float MigrationProgressPercent
        {
            get => migrationProgressPercent;
            set => SetProperty(ref migrationProgressPercent, value);
        }

        public void Message(string message)
        {
           MigrationProgressMessage = message;
        }

        /// <summary>
        /// Sets the percentage and then awaits a 10 ms delay. When the caller awaits this between
        /// steps, the main thread gets a chance to process the binding update.
        /// </summary>
        public async Task Progress(float progress)
        {
            MigrationProgressPercent = progress;
            await Task.Delay(10);
        }
    }
}
