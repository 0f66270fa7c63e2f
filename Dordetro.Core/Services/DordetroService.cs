/*
 * Records application launches in a Realm database. On the first launch for a given name it
 * creates an ApplicationInformation record flagged as a first launch, and every launch then stamps
 * that record's last-launch time.
 */
using MimeMapping;
using Newtonsoft.Json;
using Prism.Mvvm;
using Realms;
using System;
using System.Runtime.CompilerServices;
using Dordetro.Core.Extensions;
using Dordetro.Core.Model.Build;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.General;

namespace Dordetro.Core.Services
{
    public class DordetroService : BindableBase, IDordetroService
    {
        private readonly ILoggingService LoggerFacade;
        private readonly IRealmService RealmService;

        public Realm Realm => RealmService.GetDefaultRealm();
        /// <summary>
        /// Realm.Find looks the record up by primary key using AppName, so the result depends on
        /// NotifyLaunch having set AppName.
        /// </summary>
        public ApplicationInformation CurrentApplication => Realm.Find<ApplicationInformation>(AppName);

        public string AppName { get; set; }

        public DordetroService(ILoggingService loggerFacade, IRealmService realmService)
        {
            this.LoggerFacade = loggerFacade;
            RealmService = realmService;
            ConfigureImageCaching();
        }

        private void ConfigureImageCaching()
        {

        }

        public void NotifyLaunch(string appName)
        {
            // Set before the write because CurrentApplication, which is read inside the write,
            // keys on AppName.
            AppName = appName;
            Realm.Write(() =>
            {
                if (CurrentApplication == null)
                {
                    LoggerFacade.Log("First launch detected, preparing for import", Prism.Logging.Category.Info, Prism.Logging.Priority.Medium);
                    var app = new ApplicationInformation()
                    {
                        IsFirstLaunch = true,
                        ApplicationName = appName
                    };
                    Realm.Add(app);
                }

                LoggerFacade.Log("Last launch was updated", Prism.Logging.Category.Info, Prism.Logging.Priority.Low);
                // Runs on every launch, whether the record was just added or already existed.
                CurrentApplication.LastLaunch = DateTime.Now;
            });
            // Disposes the Realm obtained through the property after Write has committed the
            // transaction.
            Realm.Dispose();

        }

    }
}
