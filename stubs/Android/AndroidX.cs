// Stand-in for AndroidX (the .NET Android workload can't be had here): fragments, action bar, search and recycler views.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Fragment.App
{
    // Lifecycle driven by its activity: shown -> attached, OnCreate, OnCreateView (the view goes into the container),
    // OnViewCreated, OnResume; covered or activity paused -> OnPause, stopped; removed -> OnDestroyView, destroyed.
    public class Fragment : Java.Lang.Object
    {
        private bool _hasOptionsMenu;

        internal ActivityState State;
        internal bool Shown;
        internal int ContainerId;
        internal ViewGroup Container;

        public FragmentActivity Activity { get; private set; }
        public Context Context => Activity;
        public Resources Resources => Activity.Resources;
        public View View { get; private set; }

        public bool HasOptionsMenu
        {
            get => _hasOptionsMenu;
            set
            {
                _hasOptionsMenu = value;
                if (Shown) Activity.InvalidateOptionsMenu();
            }
        }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroyView() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }

        internal virtual void OnViewLifecycle(ViewLifecycle stage) { }

        internal void PerformCreate(FragmentActivity activity, ViewGroup container)
        {
            Activity = activity;
            // OnCreate and OnCreateView always get a null Bundle here; on Android a fragment
            // recreated from saved state gets that state.
            OnCreate(null);
            State = ActivityState.Created;
            View = OnCreateView(Activity.LayoutInflater, container, null);
            container.AddView(View);
            OnViewCreated(View, null);
            Shown = true;
            OnViewLifecycle(ViewLifecycle.Created);
        }

        internal void PerformResume()
        {
            OnViewLifecycle(ViewLifecycle.Appearing);
            OnResume();
            State = ActivityState.Resumed;
            OnViewLifecycle(ViewLifecycle.Appeared);
        }

        internal void PerformPause()
        {
            OnViewLifecycle(ViewLifecycle.Disappearing);
            OnPause();
            State = ActivityState.Paused;
            OnViewLifecycle(ViewLifecycle.Disappeared);
        }

        internal void PerformStop() => State = ActivityState.Stopped;

        internal void BringToFront()
        {
            if (State == ActivityState.Resumed || State == ActivityState.Destroyed) return;
            PerformResume();
        }

        internal void PerformDestroy()
        {
            if (State == ActivityState.Destroyed) return;
            if (State == ActivityState.Resumed) PerformPause();
            if (State == ActivityState.Paused) PerformStop();
            // Only OnDestroyView runs here; AndroidX then also calls OnDestroy and OnDetach, which
            // this stub does not have.
            OnDestroyView();
            State = ActivityState.Destroyed;
            OnViewLifecycle(ViewLifecycle.Destroyed);
        }
    }

    public class FragmentActivity : global::Android.App.Activity
    {
        internal readonly List<Fragment> Attached = new List<Fragment>();
        // The fragments shown with addToBackStack, last on top, with who to tell when the back button pops one.
        private readonly List<(Fragment Fragment, Action<Fragment> Dropped)> _backStack = new List<(Fragment, Action<Fragment>)>();

        private List<Fragment> ShownFragments() => Attached.Where(f => f.Shown && f.State != ActivityState.Destroyed).ToList();

        // The new fragment replaces the one shown in the container; with addToBackStack the old one is kept (and
        // comes back when the new one is closed), else it is destroyed and handed to `dropped`.
        internal void ShowFragment(Fragment fragment, ViewGroup container, int containerId, bool addToBackStack, Action<Fragment> dropped)
        {
            var previous = Attached.LastOrDefault(f => f.Shown && f.ContainerId == containerId);
            if (previous != null)
            {
                if (previous.State == ActivityState.Resumed) previous.PerformPause();
                if (previous.State == ActivityState.Paused) previous.PerformStop();
                // A fragment kept on the back stack keeps its view here and gets no OnDestroyView;
                // AndroidX destroys that view and calls OnCreateView again when the fragment comes
                // back.
                container.RemoveView(previous.View);
                previous.Shown = false;
                if (!addToBackStack)
                {
                    previous.PerformDestroy();
                    Attached.Remove(previous);
                    dropped(previous);
                }
            }
            fragment.ContainerId = containerId;
            fragment.Container = container;
            Attached.Add(fragment);
            if (addToBackStack) _backStack.Add((fragment, dropped));
            fragment.PerformCreate(this, container);
            if (State == ActivityState.Resumed) fragment.BringToFront();
            InvalidateOptionsMenu();
        }

        // Removes the fragment; if it was shown, the one below it in the same container comes back.
        internal void CloseFragment(Fragment fragment)
        {
            if (!Attached.Contains(fragment)) return;
            var wasShown = fragment.Shown;
            if (fragment.State == ActivityState.Resumed) fragment.PerformPause();
            if (fragment.State == ActivityState.Paused) fragment.PerformStop();
            if (wasShown) fragment.Container.RemoveView(fragment.View);
            fragment.Shown = false;
            fragment.PerformDestroy();
            Attached.Remove(fragment);
            _backStack.RemoveAll(b => b.Fragment == fragment);
            if (wasShown)
            {
                var back = Attached.LastOrDefault(f => !f.Shown && f.ContainerId == fragment.ContainerId);
                if (back != null)
                {
                    back.Container.AddView(back.View);
                    back.Shown = true;
                    if (State == ActivityState.Resumed) back.BringToFront();
                }
            }
            InvalidateOptionsMenu();
        }

        // The back button pops the last fragment put on the back stack, else finishes the activity.
        public override void OnBackPressed()
        {
            if (_backStack.Count == 0)
            {
                base.OnBackPressed();
                return;
            }
            var (fragment, dropped) = _backStack[^1];
            CloseFragment(fragment);
            dropped(fragment);
        }

        internal override void PauseChildren()
        {
            foreach (var f in ShownFragments().Where(f => f.State == ActivityState.Resumed)) f.PerformPause();
        }

        internal override void ResumeChildren()
        {
            foreach (var f in ShownFragments()) f.BringToFront();
        }

        internal override void StopChildren()
        {
            foreach (var f in ShownFragments().Where(f => f.State == ActivityState.Paused)) f.PerformStop();
        }

        internal override void DestroyChildren()
        {
            foreach (var f in Attached.ToList()) f.PerformDestroy();
            Attached.Clear();
        }

        internal override void CreateChildOptionsMenus(IMenu menu)
        {
            foreach (var f in ShownFragments().Where(f => f.HasOptionsMenu)) f.OnCreateOptionsMenu(menu, MenuInflater);
        }
    }
}

namespace AndroidX.AppCompat.App
{
    using AndroidX.Fragment.App;
    using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

    // Nothing here reads the action bar's title back: the toolbar given to SetSupportActionBar is not kept.
    public class AppCompatActivity : FragmentActivity
    {
        /// <summary>
        /// Never null here; AndroidX gives null when the theme has no action bar and no toolbar was
        /// set.
        /// </summary>
        public ActionBar SupportActionBar { get; } = new ActionBar();

        /// <summary>
        /// Empty body: on AndroidX the toolbar becomes the activity's action bar and shows its
        /// title.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar) { }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar() { }

        public string Title { get; set; }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    // SetQuery raises QueryTextChange when the text changes (nothing submits a query here).
    public class SearchView : LinearLayout
    {
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Query { get; private set; } = "";

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        /// <summary>
        /// The submit argument is ignored; on Android, true also submits the query to the query
        /// text listener.
        /// </summary>
        public void SetQuery(string query, bool submit) => Instrumentation.Execute(() =>
        {
            query ??= "";
            if (query == Query) return;
            Query = query;
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(query));
        });

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(string newText) => NewText = newText;

            public string NewText { get; }
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    // Its drawers open and close by their gravity (GravityCompat.Start...), as the user's swipe from that edge does.
    public class DrawerLayout : ViewGroup
    {
        private readonly HashSet<int> _open = new HashSet<int>();

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Opens at once and never throws; AndroidX animates the drawer and throws when no drawer
        /// has that gravity.
        /// </summary>
        public void OpenDrawer(int gravity) => Instrumentation.Execute(() => _open.Add(gravity));
        public void CloseDrawer(int gravity) => Instrumentation.Execute(() => _open.Remove(gravity));
        public bool IsDrawerOpen(int gravity) => _open.Contains(gravity);
    }
}

namespace AndroidX.Core.View
{
    public static class GravityCompat
    {
        public const int Start = 0x800003;
    }
}

namespace AndroidX.ViewPager.Widget
{
    public class ViewPager
    {
    }
}

namespace AndroidX.RecyclerView.Widget
{
    // Lays out every item at once: when an adapter is set, and on each Notify*, all view holders are created
    // (OnCreateViewHolder), bound (OnBindViewHolder) and their item views become the children.
    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null) _adapter.Owner = null;
            _adapter = adapter;
            if (adapter != null) adapter.Owner = this;
            Relayout();
        }

        // Nothing draws decorations here.
        public void AddItemDecoration(ItemDecoration decor) { }

        internal void Relayout()
        {
            RemoveAllViews();
            if (_adapter == null) return;
            for (var position = 0; position < _adapter.ItemCount; position++)
            {
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(position));
                holder.AdapterPosition = position;
                _adapter.OnBindViewHolder(holder, position);
                // An item view that already has a parent is silently not added; AndroidX throws
                // when a newly created view holder's view is attached.
                if (holder.ItemView.Parent == null) AddView(holder.ItemView);
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Owner;

            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public void NotifyDataSetChanged() => Owner?.Relayout();
            /// <summary>
            /// Lays out every item again; AndroidX rebinds only the item at that position.
            /// </summary>
            public void NotifyItemChanged(int position) => Owner?.Relayout();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            public const int NoPosition = -1;

            protected ViewHolder(View itemView) => ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));

            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = NoPosition;
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public DividerItemDecoration(Context context, int orientation) { }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>
    /// Any file gets a path under root; AndroidX maps it through the roots in the provider's paths
    /// XML and throws for a file under none.
    /// </summary>
    public class FileProvider : Java.Lang.Object
    {
        // content://<authority>/root<absolute path>; the authority must be a <provider> of the manifest, as on Android.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
            => ResourceTable.HasProvider(authority)
                ? Android.Net.Uri.Parse($"content://{authority}/root{new System.Uri(file.AbsolutePath).AbsolutePath}")
                : throw new ArgumentException($"Couldn't find meta-data for provider with authority {authority}");
    }
}
