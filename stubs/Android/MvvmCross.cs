// Stand-in for MvvmCross 7's Android platform (not served by any registry here): setup, views, presenter, binding inflate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidGlobals
    {
        Context ApplicationContext { get; }
    }

    internal sealed class MvxAndroidGlobals : IMvxAndroidGlobals
    {
        internal MvxAndroidGlobals(Context applicationContext) => ApplicationContext = applicationContext;

        public Context ApplicationContext { get; }
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    // MvxSetup's sequence: RegisterDefaultSetupDependencies (here also IMvxAndroidGlobals), CreateLogProvider,
    // CreateViewPresenter (registered as IMvxAndroidViewPresenter and IMvxViewPresenter), the binding registry and
    // FillTargetFactories, CreateApp + Initialize, then the app start (Initialize blocks until it is done and
    // rethrows its failure).
    public abstract class MvxAndroidSetup : MvxSetup
    {
        protected MvxAndroidSetup() => ResourceTable.SetAppAssembly(GetType().Assembly);

        // The setup's own assembly; the presenter looks for views in these assemblies.
        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => new[] { GetType().Assembly };

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter(AndroidViewAssemblies);

        protected override void RegisterDefaultSetupDependencies(IMvxIoCProvider iocProvider)
        {
            base.RegisterDefaultSetupDependencies(iocProvider);
            iocProvider.RegisterSingleton<IMvxAndroidGlobals>(new MvxAndroidGlobals(Application.Context));
        }

        protected override void InitializeViewsContainer()
        {
            var presenter = CreateViewPresenter();
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
        }

        // The concrete MvxAndroidSetup subclass of the assembly.
        internal static Type FindSetupType(Assembly assembly)
            => ResourceTable.SafeTypes(assembly).FirstOrDefault(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(MvxAndroidSetup).IsAssignableFrom(t))
               ?? throw new InvalidOperationException($"No class deriving from MvxAndroidSetup<TApplication> in {assembly.GetName().Name}");
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    public interface IMvxAndroidView<TViewModel> : IMvxBindingContextOwner where TViewModel : class, IMvxViewModel
    {
        TViewModel ViewModel { get; set; }
    }

    // Turns a view's lifecycle into its view model's: ViewCreated after OnCreate, ViewAppearing / ViewAppeared around
    // OnResume, ViewDisappearing / ViewDisappeared around OnPause, ViewDestroy after OnDestroy.
    internal static class MvxViewLifecycle
    {
        internal static void Dispatch(IMvxViewModel viewModel, ViewLifecycle stage)
        {
            if (viewModel == null) return;
            switch (stage)
            {
                case ViewLifecycle.Created: viewModel.ViewCreated(); break;
                case ViewLifecycle.Appearing: viewModel.ViewAppearing(); break;
                case ViewLifecycle.Appeared: viewModel.ViewAppeared(); break;
                case ViewLifecycle.Disappearing: viewModel.ViewDisappearing(); break;
                case ViewLifecycle.Disappeared: viewModel.ViewDisappeared(); break;
                case ViewLifecycle.Destroyed: viewModel.ViewDestroy(true); break;
            }
        }
    }

    // Shown by the presenter, its ViewModel is set before OnCreate. Started any other way (a plain intent), it makes
    // its own view model (the type of its ViewModel property: constructed by the IoC container, Start, Prepare,
    // Initialize) and the presenter adds it to its stack. SetContentView(int) binds the layout to the view model;
    // the bindings are released when the activity is destroyed.
    public abstract class MvxActivity : AppCompatActivity, IMvxBindingContextOwner
    {
        internal readonly MvxBindingSet Bindings = new MvxBindingSet();

        public IMvxViewModel ViewModel { get; set; }

        public void SetContentView(int layoutResId)
        {
            Bindings.Release();
            Window.Content.RemoveAllViews();
            this.BindingInflate(layoutResId, Window.Content, true);
        }

        internal override void OnViewLifecycle(ViewLifecycle stage)
        {
            if (stage == ViewLifecycle.BeforeCreate && ViewModel == null) MvxAndroidViewPresenter.Adopt(this);
            MvxViewLifecycle.Dispatch(ViewModel, stage);
            if (stage != ViewLifecycle.Destroyed) return;
            Bindings.Release();
            MvxAndroidViewPresenter.Forget(this);
        }
    }

    // OnCreate shows the layout, then creates the app's MvxAndroidSetup subclass (found in this activity's assembly)
    // and runs it; the app start then navigates to the first view model. A failure propagates to the host.
    public abstract class MvxSplashScreenActivity : MvxActivity
    {
        private readonly int _resourceId;

        protected MvxSplashScreenActivity(int resourceId) => _resourceId = resourceId;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(_resourceId);
            var setup = (MvxAndroidSetup)Instrumentation.Create(MvxAndroidSetup.FindSetupType(GetType().Assembly));
            setup.Initialize();
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    // The bindings of its view (BindingInflate) are released when the fragment is destroyed.
    public class MvxFragment : Fragment, IMvxBindingContextOwner
    {
        internal readonly MvxBindingSet Bindings = new MvxBindingSet();

        public virtual IMvxViewModel ViewModel { get; set; }

        internal override void OnViewLifecycle(ViewLifecycle stage)
        {
            MvxViewLifecycle.Dispatch(ViewModel, stage);
            if (stage == ViewLifecycle.Destroyed) Bindings.Release();
        }
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    // Shows the fragment in the view named fragmentContentResourceName (an id of the app's Resource.Id) of the
    // activity of activityHostViewModelType.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType, string fragmentContentResourceName, bool addToBackStack)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentResourceName = fragmentContentResourceName;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; }
        public string FragmentContentResourceName { get; }
        public bool AddToBackStack { get; }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    // The view of a view model is the Activity or Fragment subclass (in the view assemblies) whose public ViewModel
    // property is declared with exactly that view-model type; a view model with none can't be shown (an error naming it,
    // as MvvmCross's views container). Show prints "[presenter] Show <ViewModel>"; the work is done on the stand-in's main thread,
    // after the lifecycle step in progress, if any. Shown / Current expose the stack, bottom to top.
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        private enum Kind
        {
            Activity,
            Fragment
        }

        private sealed class Entry
        {
            public IMvxViewModel ViewModel;
            public Kind Kind;
            public Activity Activity;
            public Fragment Fragment;
        }

        private static readonly object Gate = new object();
        private static readonly List<Entry> Entries = new List<Entry>();
        private readonly List<Assembly> _assemblies;
        private Dictionary<Type, Type> _views;

        static MvxAndroidViewPresenter()
        {
            Instrumentation.Resetting += () =>
            {
                lock (Gate) Entries.Clear();
            };
        }

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies) => _assemblies = androidViewAssemblies.Distinct().ToList();

        public static IReadOnlyList<IMvxViewModel> Shown
        {
            get { lock (Gate) return Entries.Select(e => e.ViewModel).ToList(); }
        }

        public static IMvxViewModel Current
        {
            get { lock (Gate) return Entries.LastOrDefault()?.ViewModel; }
        }

        // The Activity or Fragment showing the view model (null for one not shown).
        public static object ViewFor(IMvxViewModel viewModel)
        {
            lock (Gate)
            {
                var entry = Entries.LastOrDefault(e => e.ViewModel == viewModel);
                return (object)entry?.Fragment ?? entry?.Activity;
            }
        }

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            var viewModelType = request.ViewModelType ?? request.ViewModelInstance?.GetType()
                                ?? throw new ArgumentException("The request names no view model", nameof(request));
            Console.WriteLine($"[presenter] Show {viewModelType.Name}");
            var viewType = GetViewType(viewModelType)
                           ?? throw new KeyNotFoundException($"Could not find view for {viewModelType.FullName}");
            var viewModel = request.ViewModelInstance ?? LoadViewModel(viewModelType);
            if (typeof(Activity).IsAssignableFrom(viewType))
                Instrumentation.Post(() => ShowActivity(viewType, viewModel));
            else
            {
                var attribute = viewType.GetCustomAttribute<MvxFragmentPresentationAttribute>(true)
                                ?? throw new InvalidOperationException($"{viewType.Name} has no MvxFragmentPresentation attribute");
                Instrumentation.Post(() => ShowFragment(viewType, viewModel, attribute, false));
            }
            return Task.FromResult(true);
        }

        // ViewDisappearing, the view's OnPause (fragment removed or activity finished), ViewDisappeared; the view
        // below comes back. False when the view model is not shown.
        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            Entry entry;
            lock (Gate) entry = Entries.LastOrDefault(e => e.ViewModel == viewModel);
            if (entry == null) return Task.FromResult(false);
            Console.WriteLine($"[presenter] Close {viewModel.GetType().Name}");
            Instrumentation.Post(() => CloseEntry(entry));
            return Task.FromResult(true);
        }

        protected virtual Type GetViewType(Type viewModelType)
        {
            if (_views == null)
            {
                var views = new Dictionary<Type, Type>();
                foreach (var type in _assemblies.SelectMany(ResourceTable.SafeTypes))
                {
                    if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters) continue;
                    if (!typeof(Activity).IsAssignableFrom(type) && !typeof(Fragment).IsAssignableFrom(type)) continue;
                    var declared = ViewModelProperty(type)?.PropertyType;
                    if (declared != null && declared != typeof(IMvxViewModel) && typeof(IMvxViewModel).IsAssignableFrom(declared))
                        views.TryAdd(declared, type);
                }
                _views = views;
            }
            return _views.TryGetValue(viewModelType, out var view) ? view : null;
        }

        // ---- the work, on the main thread ----

        private static void ShowActivity(Type viewType, IMvxViewModel viewModel)
        {
            var entry = new Entry { ViewModel = viewModel, Kind = Kind.Activity };
            Push(entry);
            try
            {
                Instrumentation.StartActivityNow(new Intent(Application.Context, viewType), activity =>
                {
                    entry.Activity = activity;
                    SetViewModel(activity, viewModel);
                });
            }
            catch
            {
                Remove(entry);
                throw;
            }
        }

        private static void ShowFragment(Type viewType, IMvxViewModel viewModel, MvxFragmentPresentationAttribute attribute, bool hostRequested)
        {
            var hostType = attribute.ActivityHostViewModelType;
            var host = Instrumentation.Current is MvxActivity current && hostType.IsInstanceOfType(current.ViewModel) ? current : null;
            if (host == null)
            {
                if (hostRequested) throw new InvalidOperationException($"No activity of {hostType.Name} is there to host {viewType.Name}");
                // Show the host first (its own navigation and lifecycle), then come back.
                NavigateTo(hostType).ContinueWith(t =>
                {
                    if (t.IsFaulted) Instrumentation.ReportCrash(t.Exception.GetBaseException());
                    else Instrumentation.Post(() => ShowFragment(viewType, viewModel, attribute, true));
                }, TaskContinuationOptions.ExecuteSynchronously);
                return;
            }
            var frameName = attribute.FragmentContentResourceName;
            var frameId = ResourceTable.GetId("Id", frameName);
            var container = host.FindViewById(frameId) as ViewGroup
                            ?? throw new InvalidOperationException($"{host.GetType().Name} has no ViewGroup with id {frameName} to show {viewType.Name} in");
            var fragment = (Fragment)Instrumentation.Create(viewType);
            SetViewModel(fragment, viewModel);
            var entry = new Entry { ViewModel = viewModel, Kind = Kind.Fragment, Fragment = fragment, Activity = host };
            Push(entry);
            try
            {
                host.ShowFragment(fragment, container, frameId, attribute.AddToBackStack,
                    dropped => { lock (Gate) Entries.RemoveAll(e => e.Fragment == dropped); });
            }
            catch
            {
                Remove(entry);
                throw;
            }
        }

        private static void CloseEntry(Entry entry)
        {
            lock (Gate)
            {
                if (!Entries.Contains(entry)) return;
            }
            Remove(entry);
            switch (entry.Kind)
            {
                case Kind.Fragment:
                    ((FragmentActivity)entry.Activity).CloseFragment(entry.Fragment);
                    break;
                case Kind.Activity:
                    entry.Activity?.Finish();
                    break;
            }
        }

        private static void Push(Entry entry)
        {
            lock (Gate) Entries.Add(entry);
        }

        private static void Remove(Entry entry)
        {
            lock (Gate) Entries.Remove(entry);
        }

        // ---- activities started without the presenter ----

        internal static void Adopt(MvxActivity activity)
        {
            var type = ViewModelProperty(activity.GetType())?.PropertyType;
            if (type == null || type.IsInterface || type.IsAbstract || Mvx.IoCProvider == null) return;
            var viewModel = LoadViewModel(type);
            SetViewModel(activity, viewModel);
            Push(new Entry { ViewModel = viewModel, Kind = Kind.Activity, Activity = activity });
        }

        internal static void Forget(Activity activity)
        {
            lock (Gate) Entries.RemoveAll(e => e.Activity == activity);
        }

        // ---- helpers ----

        // As the navigation service does: constructed by the IoC container, Start, Prepare, Initialize awaited
        // (a failing Initialize is written down, as MvvmCross swallows it).
        private static IMvxViewModel LoadViewModel(Type type)
        {
            var ioc = Mvx.IoCProvider ?? throw new InvalidOperationException("MvvmCross is not set up");
            var viewModel = (IMvxViewModel)ioc.IoCConstruct(type);
            viewModel.Start();
            viewModel.Prepare();
            try
            {
                viewModel.Initialize().GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[presenter] Initialize of {type.Name} failed: {e}");
            }
            return viewModel;
        }

        private static Task<bool> NavigateTo(Type viewModelType)
        {
            var navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var navigate = typeof(IMvxNavigationService).GetMethods()
                .First(m => m.Name == nameof(IMvxNavigationService.Navigate) && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 0);
            try
            {
                return (Task<bool>)navigate.MakeGenericMethod(viewModelType).Invoke(navigation, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Throw(e.InnerException);
                throw;
            }
        }

        // The ViewModel property declared nearest to the view's own class (BaseMvxActivity<T> hides MvxActivity's).
        private static PropertyInfo ViewModelProperty(Type viewType)
        {
            for (var type = viewType; type != null && type != typeof(object); type = type.BaseType)
            {
                var property = type.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null) return property;
            }
            return null;
        }

        private static void SetViewModel(object view, IMvxViewModel viewModel)
        {
            var property = ViewModelProperty(view.GetType());
            if (property?.CanWrite == true) property.SetValue(view, viewModel);
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public static class MvxBindingContextOwnerExtensions
    {
        // Inflates the layout with the owner's context (a fragment's activity, an activity itself) and binds it to the
        // owner's view model (see MvxBinding.cs); the owner keeps the bindings.
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToParent)
        {
            var (context, viewModel, bindings) = owner switch
            {
                MvxFragment fragment => (fragment.Context, fragment.ViewModel, fragment.Bindings),
                MvxActivity activity => ((Context)activity, activity.ViewModel, activity.Bindings),
                _ => throw new ArgumentException($"{owner.GetType().Name} is not an MvxActivity or MvxFragment", nameof(owner))
            };
            return MvxAndroidBinder.Inflate(context, resourceId, viewGroup, attachToParent, viewModel, bindings);
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    // Its items (ItemsSource, through MvxItemTemplate) are its children; tapping one selects it. A selection sets
    // SelectedItem (raising SelectedItemChanged), then executes HandleItemSelected with the item. As on Android, a
    // spinner given items with nothing selected selects the first one once the current step is over.
    public class MvxSpinner : Spinner
    {
        private readonly MvxItemViews _items;
        private object _selectedItem;

        public MvxSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _items = new MvxItemViews(this, attrs, SetSelection);
            ItemSelected += (sender, e) =>
            {
                SelectedItem = e.Position < _items.Items.Count ? _items.Items[e.Position] : null;
                _items.Execute(HandleItemSelected, e.Position);
            };
        }

        public event EventHandler SelectedItemChanged;

        public IEnumerable ItemsSource
        {
            get => _items.Source;
            set
            {
                _items.Source = value;
                Instrumentation.Post(() =>
                {
                    if (SelectedItem == null && _items.Items.Count > 0) SetSelection(0);
                });
            }
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value)) return;
                _selectedItem = value;
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ICommand HandleItemSelected { get; set; }
    }

    // Its items (ItemsSource, through MvxItemTemplate) are its children; ItemClick (the AdapterView event, raised
    // by PerformItemClick or an item view's PerformClick) executes the ItemClick command with the item.
    public class MvxListView : ListView
    {
        private readonly MvxItemViews _items;

        public MvxListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _items = new MvxItemViews(this, attrs, position => PerformItemClick(GetChildAt(position), position, position));
            base.ItemClick += (sender, e) => _items.Execute(ItemClick, e.Position);
        }

        public IEnumerable ItemsSource
        {
            get => _items.Source;
            set => _items.Source = value;
        }

        public new ICommand ItemClick { get; set; }
    }

    // What the user types is its PartialText (PartialTextChanged); the suggestions (ItemsSource, through
    // MvxItemTemplate) are the rows of its drop-down, read once the filter has run; tapping a row puts the item's
    // text in the field and makes the item its SelectedObject (SelectedObjectChanged).
    public class MvxAppCompatAutoCompleteTextView : EditText
    {
        private readonly MvxItemViews _items;
        private string _partialText;
        private object _selectedObject;
        private bool _completing;

        public MvxAppCompatAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DropDown = new ListView(context);
            _items = new MvxItemViews(DropDown, attrs, position =>
            {
                _completing = true;
                Text = _items.Items[position]?.ToString();
                _completing = false;
                SelectedObject = _items.Items[position];
            });
            // The filter: the text typed becomes PartialText, then the rows are read again from the suggestions.
            TextChanged += (sender, e) =>
            {
                if (_completing) return;
                PartialText = e.Text;
                _items.Source = _items.Source;
            };
        }

        public event EventHandler PartialTextChanged;
        public event EventHandler SelectedObjectChanged;

        // The list of the drop-down, its rows the suggestions.
        public ListView DropDown { get; }

        public IEnumerable ItemsSource
        {
            get => _items.Source;
            set => _items.Source = value;
        }

        public string PartialText
        {
            get => _partialText;
            set
            {
                if (_partialText == value) return;
                _partialText = value;
                PartialTextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object SelectedObject
        {
            get => _selectedObject;
            set
            {
                if (Equals(_selectedObject, value)) return;
                _selectedObject = value;
                SelectedObjectChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class MvxAppCompatRadioGroup
    {
    }
}

namespace MvvmCross.DroidX
{
    public class MvxSwipeRefreshLayout
    {
    }
}

namespace MvvmCross.DroidX.RecyclerView
{
    // Its items (ItemsSource, through MvxItemTemplate) are its children, all laid out at once; an item view's
    // PerformClick executes ItemClick with the item.
    public class MvxRecyclerView : global::AndroidX.RecyclerView.Widget.RecyclerView
    {
        private readonly MvxItemViews _items;

        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
            => _items = new MvxItemViews(this, attrs, position => _items.Execute(ItemClick, position));

        public IEnumerable ItemsSource
        {
            get => _items.Source;
            set => _items.Source = value;
        }

        public ICommand ItemClick { get; set; }
    }
}
