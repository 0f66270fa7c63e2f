using System;

namespace Docunet.Behaviours
{
    /// <summary>
    /// A tab page that knows whether it is the selected tab.
    /// </summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
