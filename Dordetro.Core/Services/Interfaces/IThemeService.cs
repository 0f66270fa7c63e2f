/*
 * Applies a named theme, reports the current one and sets the service up with a starting theme.
 */
namespace Dordetro.Core.Services.Interfaces
{
    public interface IThemeService
    {
        void ApplyTheme(string theme);
        string CurrentTheme();
        void SetupService(string themeToUse);
    }
}
