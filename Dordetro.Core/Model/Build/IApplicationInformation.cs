/*
 * Launch details of one application: its name, last launch time, theme and a first-launch flag.
 */
using System;

namespace Dordetro.Core.Model.Build
{
    public interface IApplicationInformation
    {
        string ApplicationName { get; set; }
        DateTimeOffset LastLaunch { get; set; }
        string CurrentTheme { get; set; }
        bool IsFirstLaunch { get; set; }
    }
}
