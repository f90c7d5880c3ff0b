// Stand-in for Android views (Mono.Android; the .NET Android workload can't be had here): views, inflation, menus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Gone = 8
    }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
    }

    // Click and LongClick are raised by PerformClick / PerformLongClick (on the stand-in's main thread).
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        public View(Context context) => Context = context;

        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewStates Visibility { get; set; } = ViewStates.Visible;
        public bool Enabled { get; set; } = true;

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public virtual bool PerformClick()
        {
            var handled = false;
            Instrumentation.Execute(() =>
            {
                var handler = Click;
                handled = handler != null;
                handler?.Invoke(this, EventArgs.Empty);
            });
            return handled;
        }

        public bool PerformLongClick()
        {
            var handled = false;
            Instrumentation.Execute(() =>
            {
                var handler = LongClick;
                if (handler == null) return;
                var args = new LongClickEventArgs(true);
                handler(this, args);
                handled = args.Handled;
            });
            return handled;
        }

        public View FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) => Handled = handled;

            public bool Handled { get; set; }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public virtual void AddView(View child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            // Android reports this as Java.Lang.IllegalStateException, but this stub throws
            // InvalidOperationException, so a catch written for the Android type will not match
            // here.
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
            child.LayoutParameters = AdaptLayoutParams(child.LayoutParameters);
            child.Parent = this;
            _children.Add(child);
        }

        public virtual void RemoveView(View view)
        {
            if (view != null && _children.Remove(view)) view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children) child.Parent = null;
            _children.Clear();
        }

        // The kind of layout params a child of this group gets (a RelativeLayout child gets RelativeLayout.LayoutParams).
        // Nothing reads sizes, margins or rules here: the params only have their kind.
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams();

        // Keeps params of the kind this group makes; others are replaced.
        internal LayoutParams AdaptLayoutParams(LayoutParams given)
        {
            var made = GenerateDefaultLayoutParams();
            return made.GetType().IsInstanceOfType(given) ? given : made;
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var child in _children.ToList())
            {
                var found = child.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
        }

        public class MarginLayoutParams : LayoutParams
        {
            /// <summary>
            /// The body is empty, so the margins are dropped; Android's MarginLayoutParams stores
            /// all four margins in its fields.
            /// </summary>
            public void SetMargins(int left, int top, int right, int bottom) { }
        }
    }

    // Builds views from Resources/layout/<name>.xml (see Resources.cs for where files are found). Each element
    // becomes an instance of the class it names, made with its (Context, IAttributeSet) constructor;
    // android:id gives the view's Id (the Resource.Id value of the name); children go into ViewGroups. Other
    // attributes are left to the views (they get them as the IAttributeSet).
    public class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context) => Context = context;

        public Context Context { get; }

        // Told of each view made from an element, with its attributes (the binding engine reads MvxBind there).
        internal Action<View, IAttributeSet> ViewCreated;

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = CreateTree(ResourceTable.LoadXml("layout", "Layout", resource).Root);
            if (root == null) return view;
            view.LayoutParameters = root.AdaptLayoutParams(view.LayoutParameters);
            if (!attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        private View CreateTree(XElement element)
        {
            var view = CreateView(element);
            if (view is ViewGroup group)
                foreach (var child in element.Elements()) group.AddView(CreateTree(child));
            return view;
        }

        private View CreateView(XElement element)
        {
            var name = element.Name.LocalName;
            // Android's inflater handles the include, merge and requestFocus tags itself, but this
            // stub has no view class for them and throws.
            var type = ViewTypes.Resolve(name) ?? throw new InvalidOperationException($"Layout element {name}: no view class");
            var attrs = new XmlAttributeSet(element);
            var view = Construct(type, Context, attrs);
            var id = (string)element.Attribute(XName.Get("id", ResourceTable.AndroidNs));
            if (id != null) view.Id = ResourceTable.IdFromReference(id);
            ViewCreated?.Invoke(view, attrs);
            return view;
        }

        internal static View Construct(Type type, Context context, IAttributeSet attrs)
        {
            try
            {
                var withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new[] { typeof(Context), typeof(IAttributeSet) }, null);
                if (withAttrs != null) return (View)withAttrs.Invoke(new object[] { context, attrs });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Throw(e.InnerException);
            }
            throw new InvalidOperationException($"{type.FullName} needs a (Context, IAttributeSet) constructor to be inflated");
        }
    }

    // Reads Resources/menu/<name>.xml: <item android:id android:title android:actionViewClass>.
    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        public MenuInflater(Context context) => _context = context;

        public void Inflate(int menuRes, IMenu menu)
        {
            var root = ResourceTable.LoadXml("menu", "Menu", menuRes).Root;
            // Items nested in a group or a sub-menu are added flat to the one menu, all with group
            // 0. Android instead gives them the group's id or puts them in a SubMenu.
            foreach (var item in root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var id = (string)item.Attribute(XName.Get("id", ResourceTable.AndroidNs));
                var title = (string)item.Attribute(XName.Get("title", ResourceTable.AndroidNs));
                var menuItem = menu.Add(0, ResourceTable.IdFromReference(id), menu.Size(), title);
                var actionViewClass = item.Attributes().FirstOrDefault(a => a.Name.LocalName == "actionViewClass")?.Value;
                if (actionViewClass != null)
                {
                    var type = ViewTypes.Resolve(actionViewClass)
                               ?? throw new InvalidOperationException($"Menu item {id}: no view class {actionViewClass}");
                    menuItem.SetActionView(LayoutInflater.Construct(type, _context, null));
                }
            }
        }
    }

    public enum ShowAsAction
    {
        Always = 2
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        void RemoveItem(int id);
        int Size();
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        View ActionView { get; }
        void SetShowAsAction(ShowAsAction actionEnum);
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetActionView(View view);
    }

    internal sealed class MenuImpl : Java.Lang.Object, IMenu
    {
        private readonly List<IMenuItem> _items = new List<IMenuItem>();

        /// <summary>
        /// Only the item id is kept. The title and order are ignored, while Android stores the
        /// title and sorts items by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(itemId);
            _items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);
        public void RemoveItem(int id) => _items.RemoveAll(i => i.ItemId == id);
        public int Size() => _items.Count;
    }

    internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        internal MenuItemImpl(int id) => ItemId = id;

        public int ItemId { get; }
        public View ActionView { get; private set; }

        /// <summary>
        /// SetShowAsAction and SetIcon change nothing in this stub, unlike Android, which records
        /// the action flags and the icon on the item.
        /// </summary>
        public void SetShowAsAction(ShowAsAction actionEnum) { }
        public IMenuItem SetIcon(Drawable icon) => this;
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400
    }

    // The activity's window: the root view the content view goes in (nothing reads its flags).
    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// In this stub the decor view is itself the content frame holding Resource.Id.Content. On
        /// Android, that frame is a descendant of the decor view.
        /// </summary>
        internal Window(Context context) => DecorView = new FrameLayout(context) { Id = Android.Resource.Id.Content };

        public View DecorView { get; }
        internal FrameLayout Content => (FrameLayout)DecorView;

        public void AddFlags(WindowManagerFlags flags) { }
        public void ClearFlags(WindowManagerFlags flags) { }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();

        public Display DefaultDisplay { get; } = new Display();
    }

    // The device's screen.
    public class Display : Java.Lang.Object
    {
        internal Display() { }

        /// <summary>
        /// Only WidthPixels is filled in. Android's GetRealMetrics also sets the height, density
        /// and the other metrics.
        /// </summary>
        public void GetRealMetrics(DisplayMetrics outMetrics) => outMetrics.WidthPixels = DisplayMetrics.Current().WidthPixels;
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string attribute);
    }

    // A screen 1080 pixels wide.
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        internal static DisplayMetrics Current() => new DisplayMetrics { WidthPixels = 1080 };
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
    }
}
