// Stand-in for the Flex package: the namespaces Flex and Flex.Models, which the app imports
// without using any of their types.
namespace Flex
{
    internal static class FlexNamespace
    {
    }
}

namespace Flex.Models
{
    internal static class FlexModelsNamespace
    {
    }
}
