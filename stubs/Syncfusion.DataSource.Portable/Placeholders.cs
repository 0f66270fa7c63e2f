// Stand-in for the Syncfusion.DataSource.Portable package: the namespaces Syncfusion.Data and
// Syncfusion.Data.Extensions, which the app imports without using any of their types.
namespace Syncfusion.Data
{
    internal static class DataNamespace
    {
    }
}

namespace Syncfusion.Data.Extensions
{
    internal static class DataExtensionsNamespace
    {
    }
}
