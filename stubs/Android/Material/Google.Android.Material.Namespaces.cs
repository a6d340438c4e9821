// Stands in for Material namespaces that kept files import without using any type from them;
// a namespace exists only with a type in it.
namespace Google.Android.Material.BottomNavigation
{
    internal static class Namespace { }
}

namespace Google.Android.Material.Chip
{
    internal static class Namespace { }
}

namespace Google.Android.Material.Shape
{
    internal static class Namespace { }
}
