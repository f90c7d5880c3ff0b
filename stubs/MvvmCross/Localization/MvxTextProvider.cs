// Stand-in for MvvmCross localization and the ResxLocalization plugin (not served by any registry here):
// a text provider reading a .resx ResourceManager, and the language binder a view model offers as TextSource.
using System.Globalization;
using System.Resources;
using MvvmCross.Localization;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);
    }

    // The texts of one type (namespaceName, typeName) from the IMvxTextProvider registered in the IoC container.
    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string _namespaceName;
        private readonly string _typeName;

        public MvxLanguageBinder(string namespaceName = null, string typeName = null)
        {
            _namespaceName = namespaceName;
            _typeName = typeName;
        }

        public string GetText(string entryKey) => Mvx.IoCProvider.Resolve<IMvxTextProvider>().GetText(_namespaceName, _typeName, entryKey);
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
