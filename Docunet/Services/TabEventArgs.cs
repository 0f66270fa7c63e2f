/*
 * Wraps a single Tab, set by the constructor and replaceable later.
 */
using Docunet.Model.AppData.Layout;

namespace Docunet.Services
{
    public class TabEventArgs
    {
        public TabEventArgs(Tab tab)
        {
            Tab = tab;
        }

        public Tab Tab { get; set; }
    }
}
