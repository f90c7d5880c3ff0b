// Stand-in for Android, AndroidX, Material and MvvmCross namespaces the Droid code imports but uses nothing from;
// a type must exist for the namespace to exist.
namespace Android.Accounts
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.OS.Storage
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Service.Autofill
{
    internal static class NamespaceMarker
    {
    }
}

namespace Android.Webkit
{
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.Activity.Result.Contract
{
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.CoordinatorLayout.Widget
{
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    internal static class NamespaceMarker
    {
    }
}

namespace AndroidX.Preference
{
    internal static class NamespaceMarker
    {
    }
}

namespace Google.Android.Material.AppBar
{
    internal static class NamespaceMarker
    {
    }
}

namespace Google.Android.Material.Dialog
{
    internal static class NamespaceMarker
    {
    }
}

namespace Google.Android.Material.Snackbar
{
    internal static class NamespaceMarker
    {
    }
}

namespace MvvmCross.DroidX.RecyclerView.ItemTemplates
{
    internal static class NamespaceMarker
    {
    }
}
