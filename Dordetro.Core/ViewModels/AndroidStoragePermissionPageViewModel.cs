/*
 * Exposes a fixed message for the Android storage-permission page and keeps the injected app
 * service in a public read-only field; the message is rebuilt on each read and never raises change
 * notifications.
 */
using System;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Navigation;
using Dordetro.Core.Services.Interfaces;

namespace Dordetro.Core.ViewModels {
    public class AndroidStoragePermissionPageViewModel : BindableBase {
        public readonly IAppService AppService;
        public AndroidStoragePermissionPageViewModel (IAppService appService) {
            AppService = appService;
        }
        public String Message {
            get {
                return "DocuNet Android must be given permission to access Files to work correctly.\n" +
                    "Please grant the Permission when prompted or go to Settings > Applications > DocuNet Viewer and grant the Permission there.";
            }
        }
    }
}
