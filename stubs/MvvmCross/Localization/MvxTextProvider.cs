// Stand-in for MvvmCross localization and the ResxLocalization plugin (not served by any registry here):
// a text provider reading a .resx ResourceManager.
using System.Globalization;
using System.Resources;
using MvvmCross.Localization;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }
}

namespace MvvmCross.Plugin.ResxLocalization
{
    public class MvxResxTextProvider : IMvxTextProvider
    {
        private readonly ResourceManager _resourceManager;

        public MvxResxTextProvider(ResourceManager resourceManager) => _resourceManager = resourceManager;

        // Looks the text up by its resource name in the current UI culture.
        public string GetText(string namespaceKey, string typeKey, string name)
            => _resourceManager.GetString(name, CultureInfo.CurrentUICulture);
    }
}
