/*
 * Realm-stored application state keyed by application name, with last launch time and current
 * theme.
 */
using Realms;
using System;

namespace Dordetro.Core.Model.Build
{
    public class ApplicationInformation : RealmObject, IApplicationInformation
    {
        [PrimaryKey]
        public string ApplicationName { get; set; }
        public DateTimeOffset LastLaunch { get; set; }
        public string CurrentTheme { get; set; }
        /// <summary>
        /// Not persisted by Realm; kept only in memory.
        /// </summary>
        [Ignored]
        public bool IsFirstLaunch { get; set; }
    }
}
