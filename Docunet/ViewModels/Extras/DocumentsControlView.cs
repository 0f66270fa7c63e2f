/*
 * Declares five control panels a documents view can show and three document filter levels.
 */
using Docunet.Model.AppData.Layout;
using Docunet.Model.Documents;
using Docunet.ViewModels;

namespace Docunet.ViewModels.Extras
{
    public enum ControlType
    {
        Documents,
        Search,
        Updates,
        Annotations,
        Settings
    }

    public enum FilterType
    {
        Mandatory, MandatoryOptionalUpdates, AllAvailable
    }
}
