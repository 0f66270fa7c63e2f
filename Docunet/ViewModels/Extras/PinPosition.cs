/*
 * Lists the three edges a panel can be pinned to.
 */
namespace Docunet.ViewModels.Extras
{
    public enum PinPosition
    {
        Left, Bottom, Top
    }
}
