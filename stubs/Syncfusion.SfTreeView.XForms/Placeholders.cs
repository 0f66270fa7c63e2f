// Stand-in for the Syncfusion.SfTreeView.XForms package: the namespace Syncfusion.SfTreeView.XForms,
// which the app imports without using any of its types.
namespace Syncfusion.SfTreeView.XForms
{
    internal static class TreeViewNamespace
    {
    }
}
