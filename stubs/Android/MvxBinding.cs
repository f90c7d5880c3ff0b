// Stand-in for MvvmCross's Android binding engine (not served by any registry here): the bindings a layout's views
// get when it is inflated with bindings (BindingInflate, MvxActivity.SetContentView), to a data context: the view
// model of the fragment or activity, or the item of a list's item template.
// - local:MvxBind="Target Source; Target Source": Source is a property path of the context (dotted allowed), or
//   Converter(path) with the Visibility plugin's Visibility / InvertedVisibility (bool or non-null: shown).
// - local:MvxLang="Text Key": Text bound to the context's TextSource through the Language converter, Key as parameter.
// - Target: a binding of the IMvxTargetBindingFactoryRegistry filled by the setup; else Click / LongClick, which
//   execute the source command; else a public property of the widget (string: the value's ToString(); ViewStates:
//   from a bool; the Mvx lists' ItemsSource, SelectedItem, ItemClick...). Text, Checked, SelectedItem, PartialText,
//   SelectedObject and Rating go back to the source when the widget raises their change event (what the user edits).
// - Values follow INotifyPropertyChanged along the path, raised on any thread; the widgets are set on the stand-in's
//   main thread.
// - A path the context lacks, a target the widget lacks, an unknown converter, MvxLang key or item template is an
//   error at inflate naming the layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Localization;

namespace MvvmCross.Platforms.Android.Binding
{
    internal static class MvxAndroidBinder
    {
        private static readonly Dictionary<string, Func<object, string, object>> Converters = new Dictionary<string, Func<object, string, object>>
        {
            ["Visibility"] = (value, parameter) => Shown(value) ? ViewStates.Visible : ViewStates.Gone,
            ["InvertedVisibility"] = (value, parameter) => Shown(value) ? ViewStates.Gone : ViewStates.Visible,
            ["Language"] = (value, parameter) => ((IMvxLanguageBinder)value)?.GetText(parameter)
        };

        // Inflates the layout as LayoutInflater does, then binds the views that carry MvxBind / MvxLang to dataContext.
        internal static View Inflate(Context context, int layoutId, ViewGroup root, bool attach, object dataContext, MvxBindingSet bindings)
        {
            var made = new List<(View View, IAttributeSet Attrs)>();
            var inflater = LayoutInflater.From(context);
            inflater.ViewCreated = (view, attrs) => made.Add((view, attrs));
            var inflated = inflater.Inflate(layoutId, root, attach);
            var layout = ResourceTable.GetName("Layout", layoutId);
            foreach (var (view, attrs) in made)
            {
                foreach (var (target, source) in Pairs(layout, attrs.GetAttributeValue(null, "MvxBind")))
                {
                    var call = Regex.Match(source, @"^(\w+)\((.+)\)$");
                    if (call.Success && !Converters.ContainsKey(call.Groups[1].Value))
                        throw new InvalidOperationException($"Layout {layout}: no converter {call.Groups[1].Value} (MvxBind \"{target} {source}\")");
                    var path = call.Success ? call.Groups[2].Value.Trim() : source;
                    bindings.Add(new MvxViewBinding(layout, view, target, new MvxSourcePath(layout, dataContext, path),
                        call.Success ? Converters[call.Groups[1].Value] : null, null));
                }
                foreach (var (target, key) in Pairs(layout, attrs.GetAttributeValue(null, "MvxLang")))
                {
                    var source = new MvxSourcePath(layout, dataContext, "TextSource");
                    if ((source.Value as IMvxLanguageBinder)?.GetText(key) == null)
                        throw new InvalidOperationException($"Layout {layout}: no text {key} (MvxLang \"{target} {key}\")");
                    bindings.Add(new MvxViewBinding(layout, view, target, source, Converters["Language"], key));
                }
            }
            return inflated;
        }

        // "Target Source; Target Source" -> the pairs.
        private static IEnumerable<(string Target, string Source)> Pairs(string layout, string description)
        {
            foreach (var part in (description ?? "").Split(';').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                var space = part.IndexOfAny(new[] { ' ', '\t', '\n' });
                if (space < 0) throw new InvalidOperationException($"Layout {layout}: \"{part}\" is not \"Target Source\"");
                yield return (part.Substring(0, space), part.Substring(space + 1).Trim());
            }
        }

        private static bool Shown(object value) => value is bool shown ? shown : value != null;

        // Widget updates run on the stand-in's main thread (queued there when raised on another thread).
        internal static void OnMainThread(Action action)
        {
            if (Instrumentation.IsMainThread) action();
            else Instrumentation.Post(action);
        }

        // A value as the given type: string from ToString(), ViewStates from a bool, else the value converted.
        internal static object As(object value, Type type)
        {
            if (type == typeof(string)) return value?.ToString() ?? "";
            if (type == typeof(ViewStates) && value is bool shown) return shown ? ViewStates.Visible : ViewStates.Gone;
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.CurrentCulture);
        }

        // The public instance property declared nearest to the type (a property hidden with `new` gives the derived one).
        internal static PropertyInfo Property(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0) return property;
            }
            return null;
        }
    }

    // The bindings of a view (a layout inflated with bindings, or a list's item views), released together.
    internal sealed class MvxBindingSet
    {
        private readonly List<IDisposable> _bindings = new List<IDisposable>();

        internal void Add(IDisposable binding) => _bindings.Add(binding);

        internal void Release()
        {
            foreach (var binding in _bindings) binding.Dispose();
            _bindings.Clear();
        }
    }

    // A property path of the data context, followed through INotifyPropertyChanged at each step.
    internal sealed class MvxSourcePath : IDisposable
    {
        private readonly object _root;
        private readonly string[] _names;
        private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _observed = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        private bool _released;

        internal MvxSourcePath(string layout, object root, string path)
        {
            _root = root ?? throw new InvalidOperationException($"Layout {layout}: no data context to bind {path} to");
            _names = path.Split('.');
            var type = root.GetType();
            foreach (var name in _names)
            {
                var property = MvxAndroidBinder.Property(type, name)
                               ?? throw new InvalidOperationException($"Layout {layout}: {root.GetType().Name} has no property {path}");
                type = property.PropertyType;
                CanWrite = property.SetMethod?.IsPublic == true;
            }
            Observe();
        }

        // Raised when a property along the path changes (on the thread that raised it).
        internal event Action Changed;

        internal bool CanWrite { get; }

        internal object Value
        {
            get
            {
                var value = _root;
                foreach (var name in _names)
                {
                    if (value == null) return null;
                    value = MvxAndroidBinder.Property(value.GetType(), name).GetValue(value);
                }
                return value;
            }
            set
            {
                var owner = _root;
                foreach (var name in _names.Take(_names.Length - 1))
                {
                    if (owner == null) return;
                    owner = MvxAndroidBinder.Property(owner.GetType(), name).GetValue(owner);
                }
                var property = owner == null ? null : MvxAndroidBinder.Property(owner.GetType(), _names[^1]);
                property?.SetValue(owner, MvxAndroidBinder.As(value, property.PropertyType));
            }
        }

        public void Dispose()
        {
            lock (_observed)
            {
                _released = true;
                Unobserve();
            }
        }

        private void Observe()
        {
            lock (_observed)
            {
                Unobserve();
                if (_released) return;
                var current = _root;
                for (var i = 0; i < _names.Length && current != null; i++)
                {
                    var name = _names[i];
                    var last = i == _names.Length - 1;
                    if (current is INotifyPropertyChanged source)
                    {
                        PropertyChangedEventHandler handler = (sender, e) =>
                        {
                            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != name) return;
                            if (!last) Observe();
                            Changed?.Invoke();
                        };
                        source.PropertyChanged += handler;
                        _observed.Add((source, handler));
                    }
                    if (!last) current = MvxAndroidBinder.Property(current.GetType(), name).GetValue(current);
                }
            }
        }

        private void Unobserve()
        {
            foreach (var (source, handler) in _observed) source.PropertyChanged -= handler;
            _observed.Clear();
        }
    }

    // One "Target Source" of a view.
    internal sealed class MvxViewBinding : IDisposable
    {
        // The widget events that carry what the user edits back to the source.
        private static readonly Dictionary<string, string> Edits = new Dictionary<string, string>
        {
            ["Text"] = "TextChanged",
            ["Checked"] = "CheckedChange",
            ["SelectedItem"] = "SelectedItemChanged",
            ["PartialText"] = "PartialTextChanged",
            ["SelectedObject"] = "SelectedObjectChanged",
            ["Rating"] = "RatingBarChange"
        };

        private readonly View _view;
        private readonly string _target;
        private readonly MvxSourcePath _source;
        private readonly Func<object, string, object> _converter;
        private readonly string _parameter;
        private readonly IMvxTargetBinding _custom;
        private readonly PropertyInfo _property;
        private readonly EventInfo _edited;
        private readonly Delegate _onEdited;
        private bool _applying;
        private volatile bool _released;

        internal MvxViewBinding(string layout, View view, string target, MvxSourcePath source, Func<object, string, object> converter, string parameter)
        {
            _view = view;
            _target = target;
            _source = source;
            _converter = converter;
            _parameter = parameter;
            var ioc = Mvx.IoCProvider;
            IMvxTargetBinding custom = null;
            if (ioc?.CanResolve<IMvxTargetBindingFactoryRegistry>() == true
                && ioc.Resolve<IMvxTargetBindingFactoryRegistry>().TryCreateBinding(view, target, out custom))
                _custom = custom;
            else if (target == "Click")
                view.Click += OnClick;
            else if (target == "LongClick")
                view.LongClick += OnLongClick;
            else
            {
                _property = MvxAndroidBinder.Property(view.GetType(), target);
                if (_property?.SetMethod?.IsPublic != true)
                    throw new InvalidOperationException($"Layout {layout}: {view.GetType().Name} has no property {target} to bind");
                if (converter == null && source.CanWrite && Edits.TryGetValue(target, out var edit) && (_edited = view.GetType().GetEvent(edit)) != null)
                {
                    _onEdited = Delegate.CreateDelegate(_edited.EventHandlerType, this,
                        typeof(MvxViewBinding).GetMethod(nameof(OnEdited), BindingFlags.NonPublic | BindingFlags.Instance));
                    _edited.AddEventHandler(view, _onEdited);
                }
            }
            if (_custom == null && _property == null) return;
            source.Changed += () => MvxAndroidBinder.OnMainThread(Apply);
            Apply();
        }

        public void Dispose()
        {
            _released = true;
            _source.Dispose();
            _custom?.Dispose();
            _edited?.RemoveEventHandler(_view, _onEdited);
            _view.Click -= OnClick;
            _view.LongClick -= OnLongClick;
            // A list lets go of its items (and of their item views' bindings).
            if (_target == "ItemsSource") _property?.SetValue(_view, null);
        }

        private void Apply()
        {
            if (_released) return;
            var value = _source.Value;
            if (_converter != null) value = _converter(value, _parameter);
            _applying = true;
            try
            {
                if (_custom != null) _custom.SetValue(value);
                else _property.SetValue(_view, MvxAndroidBinder.As(value, _property.PropertyType));
            }
            finally
            {
                _applying = false;
            }
        }

        private void OnEdited(object sender, EventArgs e)
        {
            if (_applying || _released) return;
            // A value the source refuses (its setter throws) is logged, as MvvmCross does; the widget keeps what was typed.
            try { _source.Value = _property.GetValue(_view); }
            catch (Exception ex) { Console.WriteLine($"[binding] {_target}: {ex.GetBaseException().Message}"); }
        }

        private void OnClick(object sender, EventArgs e) => Execute();

        private void OnLongClick(object sender, View.LongClickEventArgs e) => e.Handled = Execute();

        private bool Execute()
        {
            if (_source.Value is not ICommand command || !command.CanExecute(null)) return false;
            command.Execute(null);
            return true;
        }
    }

    // The item views of a bound list: for each item of ItemsSource, the list's MvxItemTemplate inflated and bound to
    // the item (without a template, a TextView showing the item's ToString()), added as the list's children; all made
    // again when the source raises CollectionChanged, at the next layout pass (once the main thread's current task is
    // over), from the last items told. An item view's PerformClick is handed to the list.
    internal sealed class MvxItemViews
    {
        private readonly ViewGroup _list;
        private readonly int _template;
        private readonly Action<int> _click;
        private readonly List<object> _items = new List<object>();
        private readonly MvxBindingSet _bindings = new MvxBindingSet();
        private IEnumerable _source;
        private List<object> _pending;

        internal MvxItemViews(ViewGroup list, IAttributeSet attrs, Action<int> click)
        {
            _list = list;
            _click = click;
            var template = attrs?.GetAttributeValue(null, "MvxItemTemplate");
            if (template == null) return;
            _template = ResourceTable.GetId("Layout", template.Substring(template.IndexOf('/') + 1));
            if (_template == 0) throw new InvalidOperationException($"{list.GetType().Name}: no layout {template} (MvxItemTemplate)");
        }

        internal IReadOnlyList<object> Items => _items;

        internal IEnumerable Source
        {
            get => _source;
            set
            {
                if (_source is INotifyCollectionChanged old) old.CollectionChanged -= OnCollectionChanged;
                _source = value;
                if (value is INotifyCollectionChanged observed) observed.CollectionChanged += OnCollectionChanged;
                Layout(Snapshot());
            }
        }

        // Executes the list's command with the item at that position.
        internal void Execute(ICommand command, int position)
        {
            var item = position >= 0 && position < _items.Count ? _items[position] : null;
            if (command?.CanExecute(item) == true) command.Execute(item);
        }

        // The items as the source holds them when it tells of a change (on the thread that changed it).
        private List<object> Snapshot() => _source?.Cast<object>().ToList() ?? new List<object>();

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (sender == _source) Layout(Snapshot());
        }

        private void Layout(List<object> items)
        {
            bool queued;
            lock (_bindings)
            {
                queued = _pending != null;
                _pending = items;
            }
            if (queued) return;
            Instrumentation.Post(() =>
            {
                lock (_bindings) (items, _pending) = (_pending, null);
                Show(items);
            }, layout: true);
        }

        private void Show(List<object> items)
        {
            _bindings.Release();
            _list.RemoveAllViews();
            _items.Clear();
            _items.AddRange(items);
            for (var i = 0; i < _items.Count; i++)
            {
                var position = i;
                var view = _template == 0
                    ? new TextView(_list.Context) { Text = _items[i]?.ToString() ?? "" }
                    : MvxAndroidBinder.Inflate(_list.Context, _template, _list, false, _items[i], _bindings);
                view.Click += (sender, e) => _click(position);
                _list.AddView(view);
            }
        }
    }
}
