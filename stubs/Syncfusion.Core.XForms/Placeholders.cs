// Stand-in for the Syncfusion.Core.XForms package: namespaces the app imports without using any
// of their types.
namespace Syncfusion.Core.XForms
{
    internal static class CoreNamespace
    {
    }
}

namespace Syncfusion.XForms.DropDownView
{
    internal static class DropDownViewNamespace
    {
    }
}

namespace Syncfusion.SfDataGrid.XForms
{
    internal static class DataGridNamespace
    {
    }
}
