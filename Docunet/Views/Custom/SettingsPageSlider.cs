using Syncfusion.SfRangeSlider.XForms;

namespace Docunet.Views.Custom
{
    /// <summary>
    /// The settings page's text size and zoom slider; the slider itself is the parameter of the
    /// settings commands, which read its Value.
    /// </summary>
    public class SettingsPageSlider : SfRangeSlider
    {
    }
}
