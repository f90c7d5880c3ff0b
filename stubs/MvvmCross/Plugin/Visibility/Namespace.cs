// Stand-in for MvvmCross.Plugin.Visibility (not served by any registry here): the project imports this
// namespace but uses nothing from it; a type must exist for the namespace to exist.
namespace MvvmCross.Plugin.Visibility
{
    internal static class NamespaceMarker
    {
    }
}
