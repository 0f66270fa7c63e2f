// Stand-in for the Syncfusion.SfListView.XForms package (Syncfusion.ListView.XForms), written
// from the app's callers.
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// The drag handle inside a list row; its content is the handle's look. A drag started on it
    /// moves the row in ListView (the device stand-in drops rows through ListView.SendItemDragged).
    /// </summary>
    public class DragIndicatorView : ContentView
    {
        public SfListView ListView { get; set; }
    }
}
