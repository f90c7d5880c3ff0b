/*
 * Configures MvvmCross startup on Android for Core.App. It widens the assemblies searched for view
 * types, adds custom binding targets, installs a custom presenter and logger provider, and maps
 * core service types to Android implementations. RegisterDefaultSetupDependencies builds the app
 * instance and registers FileSystemService. CreateApp and CreateLogProvider both depend on those
 * results, so they must run after it.
 */
using AndroidX.AppCompat.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Internal;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.DroidX;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using n2jSoft.Iconify.Droid.Widget;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Android.Widget;
using Android.Views;
using TelraDex.Core;
using TelraDex.Core.Logs;
using TelraDex.Core.Services;
using TelraDex.Droid.Bindings;
using TelraDex.Core.Services.Synchronisation;
using TelraDex.Droid.BackgroundServices;
using TelraDex.Droid.Services;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;
using Microsoft.Extensions.Logging;

namespace TelraDex.Droid
{
    public class Setup : MvxAndroidSetup<Core.App>
    {
        #region Fields
        /// <summary>
        /// Created in RegisterDefaultSetupDependencies and returned by CreateApp; it stays null
        /// until then.
        /// </summary>
        IMvxApplication app;
        #endregion

        #region Methods

        #region
        /// <summary>
        /// Starts from the base list and adds the assemblies holding the drawer, toolbar, pager,
        /// recycler, icon, spinner, material and radio-group widgets, so layouts that name those
        /// view types can be resolved; CreateViewPresenter also receives this list.
        /// </summary>
        protected override IEnumerable<Assembly> AndroidViewAssemblies
        {
            get
            {
                var list = new List<Assembly>(base.AndroidViewAssemblies);
                list.Add(typeof(ScrimInsetsFrameLayout).Assembly);
                list.Add(typeof(AndroidX.DrawerLayout.Widget.DrawerLayout).Assembly);
                list.Add(typeof(AndroidX.AppCompat.Widget.Toolbar).Assembly);
                list.Add(typeof(ViewPager).Assembly);
                list.Add(typeof(MvxSwipeRefreshLayout).Assembly);
                list.Add(typeof(MvxRecyclerView).Assembly);
                list.Add(typeof(IconTextView).Assembly);
                list.Add(typeof(MvxSpinner).Assembly);
                list.Add(typeof(MvxAppCompatAutoCompleteTextView).Assembly);
                list.Add(typeof(FloatingActionButton).Assembly);
                list.Add(typeof(TextInputLayout).Assembly);
                list.Add(typeof(MvxAppCompatRadioGroup).Assembly);
                return list;
            }
        }
        #endregion

        #region


        /// <summary>
        /// Returns the instance built earlier rather than constructing one, so a call before
        /// RegisterDefaultSetupDependencies would yield null.
        /// </summary>
        protected override IMvxApplication CreateApp()
        {
            return app;
        }
        
        protected override IMvxLogProvider CreateLogProvider()
        {
            // Resolves FileSystemService from the container, so its registration must already
            // exist; the base path is the log folder joined with "TelraDex", followed by a date
            // format string and a .log suffix.
            var instance = new MvxTelraDexLoggerProvider(Path.Combine(Mvx.IoCProvider.Resolve<FileSystemService>().DossierLogs, "TelraDex"), ".yyyy-MM-dd", ".log");
            // The same object is registered as ILoggerProvider, so code using
            // Microsoft.Extensions.Logging gets the provider MvvmCross logs through.
            Mvx.IoCProvider.RegisterSingleton<ILoggerProvider>(instance);
            return instance;
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // Custom targets are added before the base call; ErrorMessage is registered separately
            // for TextView, Spinner and any View, each wrapping the target in an
            // ErrorMessageBinding.
            registry.RegisterFactory(new MvxCustomBindingFactory<ImageView>("ByteImage", (imageView) => new BytesToImageBinding(imageView)));
            registry.RegisterCustomBindingFactory<VideoView>("VideoUri", (videoView) => new MvxVideoViewUriTargetBinding(videoView));
            registry.RegisterFactory(new MvxCustomBindingFactory<TextView>("ErrorMessage", (textView) => new ErrorMessageBinding(textView)));
            registry.RegisterFactory(new MvxCustomBindingFactory<Spinner>("ErrorMessage", (spinner) => new ErrorMessageBinding(spinner)));
            registry.RegisterFactory(new MvxCustomBindingFactory<View>("ErrorMessage", (v) => new ErrorMessageBinding(v)));

            base.FillTargetFactories(registry);
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            // Receives the widened assembly list, then is registered so that code resolving
            // IMvxAndroidViewPresenter gets this presenter.
            var instance = new MvxCustomDroidPresenter(AndroidViewAssemblies);
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidViewPresenter>(instance);
            return instance;
        }

        protected override void RegisterDefaultSetupDependencies(IMvxIoCProvider mvxIoCProvider)
        {
            // Base registrations run first; the factory-based singletons below are built lazily on
            // first resolve, while IStartService is registered as an already created instance.
            base.RegisterDefaultSetupDependencies(mvxIoCProvider);
            app = new Core.App();
            Mvx.IoCProvider.RegisterSingleton<CommunicationService>(() => new CommunicationAndroidService());
            Mvx.IoCProvider.RegisterSingleton<DisplayService>(() => new DisplayAndroidService());
            Mvx.IoCProvider.RegisterSingleton<FileSystemService>(() => new FileSystemAndroidService());
            Mvx.IoCProvider.RegisterSingleton<EndoscopeService>(() => new EndoscopeService());
            Mvx.IoCProvider.RegisterSingleton<BatteryService>(() => new BatteryAndroidService());
            Mvx.IoCProvider.RegisterSingleton<ContextService>(() => new ContextAndroidService());
            Mvx.IoCProvider.RegisterSingleton<SynchronisationService>(() => new SynchronisationAndroidService());
            Mvx.IoCProvider.RegisterSingleton<EncryptService>(() => new EncryptService());
            Mvx.IoCProvider.RegisterSingleton<NotificationService>(() => new NotificationAndroidService());
            Mvx.IoCProvider.RegisterSingleton<IStartService>(new startServiceAndroid());
        }

        #endregion
        #endregion
    }
}
