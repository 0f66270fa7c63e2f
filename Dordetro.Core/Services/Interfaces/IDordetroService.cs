/*
 * Holds the current application's details. NotifyLaunch receives the application's name at
 * startup.
 */
using Dordetro.Core.Model.Build;

namespace Dordetro.Core.Services.Interfaces
{
    public interface IDordetroService
    {
        ApplicationInformation CurrentApplication { get; }
        void NotifyLaunch(string appName);
    }
}
