// Stand-in for Android, AndroidX, Material and MvvmCross namespaces the Droid code imports but uses nothing from.
namespace Android.Accounts
{
    public sealed class AccountManager
    {
        private AccountManager() { }
    }
}

namespace Android.OS.Storage
{
    public sealed class StorageManager
    {
        private StorageManager() { }
    }
}

namespace Android.Service.Autofill
{
    public abstract class AutofillService
    {
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
    }
}

namespace Android.Webkit
{
    public sealed class MimeTypeMap
    {
        private MimeTypeMap() { }
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public sealed class ActivityResultContracts
    {
        private ActivityResultContracts() { }
    }
}

namespace AndroidX.Core.Graphics.Drawable
{
    public static class DrawableCompat
    {
    }
}

namespace AndroidX.Preference
{
    public static class PreferenceManager
    {
    }
}

namespace Google.Android.Material.Dialog
{
    public sealed class MaterialAlertDialogBuilder
    {
        private MaterialAlertDialogBuilder() { }
    }
}

namespace Google.Android.Material.Snackbar
{
    public sealed class Snackbar
    {
        private Snackbar() { }
    }
}

namespace MvvmCross.Platforms.Android.Binding
{
    public static class MvxAndroidPropertyBinding
    {
    }
}
