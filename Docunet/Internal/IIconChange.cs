/*
 * Declares the contract a tab view model uses to expose its icon and selection.
 */
namespace Docunet.Internal
{
    public interface IIconChange
    {
        string CurrentIcon { get; }

        bool IsSelected { get; set; }
    }
}
