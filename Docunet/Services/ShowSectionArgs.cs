using System;
using Docunet.Model.Documents;

namespace Docunet.Services
{
    /// <summary>
    /// Each constructor fills only one of Section or TabData, so handlers must check which one is
    /// non-null.
    /// </summary>
    public class ShowSectionArgs : EventArgs
    {
        /// <summary>
        /// Event arguments to show a particular section of a document
        /// </summary>
        /// <param name="section">Which section to show</param>
        public ShowSectionArgs(TableContentSection section)
        {
            Section = section;
        }

        /// <summary>
        /// Event arguments to show a particular tab of a document
        /// </summary>
        /// <param name="tabData">Which tab to show</param>
        public ShowSectionArgs(TabData tabData)
        {
            TabData = tabData;
        }

        /// <summary>
        /// Which section to show
        /// </summary>
        public TableContentSection Section { get; set; }

        /// <summary>
        /// Which tab to show
        /// </summary>
        public TabData TabData { get; set; }
    }
}
