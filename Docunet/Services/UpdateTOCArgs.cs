using Docunet.Model.AppData.Layout;
using System;

namespace Docunet.Services
{
    /// <summary>
    /// This is the event args that pass the current position from the detail view model to
    /// the view so that we can reselect the correct item in the TOC
    /// </summary>
    public class UpdateTOCArgs : System.EventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public UpdateTOCArgs(TabHistory position)
        {
            // This reference is kept as given, so changes made later to the same TabHistory object
            // show up in these args.
            CurrentPosition = position;
        }

        /// <summary>
        /// The current position of the view
        /// </summary>
        public TabHistory CurrentPosition { get; set; }
    }
}
