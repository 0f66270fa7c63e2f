/*
 * Follows the same flow as the migration page, but drives the repair service. The view model
 * passes itself as the IMigrationReporter that receives message and progress callbacks. A queued
 * main-thread callback shows the intro for one second, then the progress view. It then awaits
 * RepairData, rescans users, attempts a login, and navigates to the main page with user =
 * "CheckStatus" so the licence check runs there.
 */
using System;
using System.Threading.Tasks;
using Docunet.Model.AppData;
using Docunet.Services;
using Realms;
using Prism.Mvvm;
using Prism.Navigation;
using Dordetro.Core.Services.Interfaces;
using Xamarin.Forms;

namespace Docunet.ViewModels
{
    public class RepairPageViewModel : BindableBase, IMigrationReporter
    {
        private readonly IRepairService repairService;
        private bool showMigrationProgress;
        private float migrationProgressPercent;
        private bool showMigrationIntro;
        private string migrationProgressLabel = "Repairing data, please wait...";
        private string migrationProgressMessage = string.Empty;

        public RepairPageViewModel(
            INavigationService navigationService,
            IUserService userService,
            IRepairService repairService)
        {
            this.repairService = repairService;

            // Because this runs in a queued callback, the constructor returns before the repair
            // begins.
            Device.BeginInvokeOnMainThread(async () =>
            {
                ShowMigrationIntro = true;
                ShowMigrationProgress = false;
                await Task.Delay(1000);
                ShowMigrationIntro = false;
                ShowMigrationProgress = true;
                MigrationProgressPercent = 0;
                MigrationProgressMessage = string.Empty;

                // User scanning and login wait until the repair has completed.
                await this.repairService.RepairData(this);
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
        /// Sets the percentage and then awaits 10 ms, which gives the main thread a chance to show
        /// the new value when the repair service awaits each report.
        /// </summary>
        public async Task Progress(float progress)
        {
            MigrationProgressPercent = progress;
            await Task.Delay(10);
        }
    }
}
