namespace Docunet.Internal
{
    /// <summary>
    /// Platform control of the screen orientation.
    /// </summary>
    public interface IOrientationHandler
    {
        void ForcePortrait();
    }
}
