namespace Docunet.Services
{
    /// <summary>
    /// Platform switch between full-screen and normal display.
    /// </summary>
    public interface IDisplayConfiguration
    {
        void SwitchFullscreen();

        void SwitchNormal();
    }
}
