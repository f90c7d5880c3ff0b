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
using Android.OS;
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

        protected virtual void OnFinishInflate() { }

        internal void FinishInflate() => OnFinishInflate();


        public bool Post(Action action)
        {
            action();
            return true;
        }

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

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
            child.LayoutParameters = AdaptLayoutParams(child.LayoutParameters);
            child.Parent = this;
            if (index < 0 || index > _children.Count) _children.Add(child);
            else _children.Insert(index, child);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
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

        // The layout params a child of this group gets (a RelativeLayout child gets RelativeLayout.LayoutParams...).
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        // Keeps params of the kind this group makes; others are converted (sizes and margins kept).
        internal LayoutParams AdaptLayoutParams(LayoutParams given)
        {
            var made = GenerateDefaultLayoutParams();
            if (given == null) return made;
            if (made.GetType().IsInstanceOfType(given)) return given;
            made.Width = given.Width;
            made.Height = given.Height;
            if (given is MarginLayoutParams from && made is MarginLayoutParams to)
                to.SetMargins(from.LeftMargin, from.TopMargin, from.RightMargin, from.BottomMargin);
            return made;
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
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public MarginLayoutParams(LayoutParams source) : base(source) { }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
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

        public static LayoutInflater From(Context context) => new LayoutInflater(context ?? Application.Context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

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
            view.FinishInflate();
            return view;
        }

        private View CreateView(XElement element)
        {
            var name = element.Name.LocalName;
            var type = ViewTypes.Resolve(name) ?? throw new InvalidOperationException($"Layout element {name}: no view class");
            var attrs = new XmlAttributeSet(element);
            var view = Construct(type, Context, attrs);
            var id = element.Attributes().FirstOrDefault(a => a.Name.LocalName == "id"
                                                              && (a.Name.NamespaceName == ResourceTable.AndroidNs || a.Name.NamespaceName == ""));
            if (id != null) view.Id = ResourceTable.IdFromReference(id.Value);
            var width = Dimension((string)element.Attribute(XName.Get("layout_width", ResourceTable.AndroidNs)));
            var height = Dimension((string)element.Attribute(XName.Get("layout_height", ResourceTable.AndroidNs)));
            if (width.HasValue || height.HasValue)
                view.LayoutParameters = new ViewGroup.LayoutParams(width ?? ViewGroup.LayoutParams.WrapContent, height ?? ViewGroup.LayoutParams.WrapContent);
            ViewCreated?.Invoke(view, attrs);
            return view;
        }

        // Parent-specific params are made when the view is added; keep the sizes read from the file.
        private static int? Dimension(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            if (value == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            return float.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number)
                ? (int)number
                : null;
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
        IMenuItem GetItem(int index);
        void RemoveItem(int id);
        void Clear();
        int Size();
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        string Title { get; }
        bool IsVisible { get; }
        Drawable Icon { get; }
        View ActionView { get; }
        ShowAsAction ShowAsAction { get; }
        void SetShowAsAction(ShowAsAction actionEnum);
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetActionView(View view);
    }

    internal sealed class MenuImpl : Java.Lang.Object, IMenu
    {
        private readonly List<IMenuItem> _items = new List<IMenuItem>();

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(itemId, title);
            _items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => _items[index];
        public void RemoveItem(int id) => _items.RemoveAll(i => i.ItemId == id);
        public void Clear() => _items.Clear();
        public int Size() => _items.Count;
    }

    internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        internal MenuItemImpl(int id, string title)
        {
            ItemId = id;
            Title = title;
        }

        public int ItemId { get; }
        public string Title { get; }
        public bool IsVisible { get; private set; } = true;
        public Drawable Icon { get; private set; }
        public View ActionView { get; private set; }
        public ShowAsAction ShowAsAction { get; private set; }

        public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;
        public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400
    }

    // The activity's window: its flags and the root view the content view goes in.
    public class Window : Java.Lang.Object
    {
        internal Window(Context context) => DecorView = new FrameLayout(context) { Id = Android.Resource.Id.Content };

        public WindowManagerFlags Flags { get; private set; }
        public View DecorView { get; }
        internal FrameLayout Content => (FrameLayout)DecorView;

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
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

    // The screen of AndroidDevice (ScreenWidthPixels, ScreenHeightPixels, Density).
    public class Display : Java.Lang.Object
    {
        internal Display() { }

        public void GetRealMetrics(DisplayMetrics outMetrics) => outMetrics.CopyFrom(DisplayMetrics.Current());
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string attribute);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int DensityDpi { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }

        internal static DisplayMetrics Current()
        {
            var density = AndroidDevice.Density;
            return new DisplayMetrics
            {
                WidthPixels = AndroidDevice.ScreenWidthPixels,
                HeightPixels = AndroidDevice.ScreenHeightPixels,
                Density = density,
                ScaledDensity = density,
                DensityDpi = (int)(160 * density),
                Xdpi = 160 * density,
                Ydpi = 160 * density
            };
        }

        internal void CopyFrom(DisplayMetrics other)
        {
            WidthPixels = other.WidthPixels;
            HeightPixels = other.HeightPixels;
            Density = other.Density;
            ScaledDensity = other.ScaledDensity;
            DensityDpi = other.DensityDpi;
            Xdpi = other.Xdpi;
            Ydpi = other.Ydpi;
        }
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
        public int Data { get; set; }
    }

    // Writes "[log] D/tag: message" lines to the console.
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);

        private static int Write(char level, string tag, string msg)
        {
            Console.WriteLine($"[log] {level}/{tag}: {msg}");
            return 0;
        }
    }
}
