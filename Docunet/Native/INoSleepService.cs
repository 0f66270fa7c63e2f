namespace Docunet.Native
{
    /// <summary>
    /// Keeps the screen on while active.
    /// </summary>
    public interface INoSleepService
    {
        void Activate();

        void Release();
    }
}
