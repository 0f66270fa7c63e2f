namespace Dordetro.Core.Services.Interfaces
{
    /// <summary>
    /// The platform's part of the core library; the platform project registers it.
    /// </summary>
    public interface IAppService
    {
        string GetiOSBundleIdentifer();
        string GetAndroidExternalStoragePath();
        void ExitApp();
    }
}
