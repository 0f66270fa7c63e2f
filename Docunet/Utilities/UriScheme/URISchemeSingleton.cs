/*
 * Shares one eagerly created, bindable holder for a Uri across the app, and the private
 * constructor blocks any other instance.
 */
using Prism.Mvvm;
using System;

namespace Docunet.Utilities.UriScheme
{
    public class URISchemeSingleton : BindableBase
    {
        private static readonly URISchemeSingleton Instance = new URISchemeSingleton();

        private URISchemeSingleton()
        {
        }

        private Uri _uriScheme;
        public Uri UriScheme
        {
            get { return _uriScheme; } 
            set 
            { 
                _uriScheme = value;
                // Raises the notification on every set, even when the value is unchanged.
                RaisePropertyChanged(nameof(UriScheme));
            }
        }

        public static URISchemeSingleton GetInstance()
        {
            return Instance;
        }
    }
}
