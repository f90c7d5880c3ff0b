// Stand-in for Android's resource system (the .NET Android workload can't be had here): Resource class and XML files.
// Conventions:
// - The Resource class is the type named "Resource" (with a nested class Layout or Id) in the app's assembly: the
//   assembly of the launched activity or of the MvvmCross setup; the one in the assembly's root namespace wins.
//   Its nested classes (Layout, Id, Menu, String, Mipmap, Color...) hold int constants or static int fields.
// - A layout/menu id is turned into its field name, and the file is Resources/<folder>/<name>.xml (or .axml), the
//   name matched without regard to case, looked for beside the app's assembly, then in AppContext.BaseDirectory.
// - Strings and colours come from every Resources/values/*.xml (<string name="..."> and <color name="...">).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Content.Res
{
    internal static class ResourceTable
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private const int SyntheticIdBase = 0x7f0f0000;
        private const int DefaultColorPrimaryId = 0x7f060000;
        private const string DefaultPackage = "com.telradex.app";

        private static readonly object Gate = new object();
        private static Assembly _appAssembly;
        private static Type _resourceClass;
        private static readonly Dictionary<string, Dictionary<string, int>> _fields = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> _syntheticIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, (Dictionary<string, string> Strings, Dictionary<string, string> Colors)> _values =
            new Dictionary<string, (Dictionary<string, string>, Dictionary<string, string>)>();

        internal static void SetAppAssembly(Assembly assembly)
        {
            if (assembly == null || assembly == typeof(ResourceTable).Assembly) return;
            lock (Gate)
            {
                if (_appAssembly == assembly) return;
                _appAssembly = assembly;
                _resourceClass = null;
                _fields.Clear();
            }
        }

        internal static Assembly AppAssembly
        {
            get
            {
                lock (Gate)
                {
                    if (_appAssembly != null) return _appAssembly;
                }
                return ResourceClass?.Assembly ?? Assembly.GetEntryAssembly();
            }
        }

        internal static Type ResourceClass
        {
            get
            {
                lock (Gate)
                {
                    return _resourceClass ??= FindResourceClass();
                }
            }
        }

        private static Type FindResourceClass()
        {
            var ours = typeof(ResourceTable).Assembly;
            var assemblies = new List<Assembly>();
            if (_appAssembly != null) assemblies.Add(_appAssembly);
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a != ours && a != _appAssembly && !a.IsDynamic && !IsFramework(a)));
            foreach (var assembly in assemblies)
            {
                var candidates = SafeTypes(assembly)
                    .Where(t => t.Name == "Resource" && (Nested(t, "Layout") != null || Nested(t, "Id") != null))
                    .ToList();
                if (candidates.Count == 0) continue;
                var root = assembly.GetName().Name;
                return candidates.FirstOrDefault(t => t.Namespace == root) ?? candidates[0];
            }
            return null;
        }

        internal static bool IsFramework(Assembly a)
        {
            var name = a.GetName().Name ?? "";
            return name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft.", StringComparison.Ordinal)
                   || name == "mscorlib" || name == "netstandard";
        }

        internal static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static Type Nested(Type t, string name)
            => t.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));

        // name -> value of the int fields of Resource.<kind> ("Id", "Layout", "String"...).
        private static Dictionary<string, int> Fields(string kind)
        {
            var resource = ResourceClass;
            lock (Gate)
            {
                if (_fields.TryGetValue(kind, out var known)) return known;
                var map = new Dictionary<string, int>();
                var nested = resource == null ? null : Nested(resource, kind);
                if (nested != null)
                {
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                                 .Where(f => f.FieldType == typeof(int)))
                        map[field.Name] = (int)field.GetValue(null);
                }
                if (resource != null) _fields[kind] = map;
                return map;
            }
        }

        // 0 when unknown (an id not in Resource.Id may still have been given a synthetic one by a layout).
        internal static int GetId(string kind, string name)
        {
            if (string.IsNullOrEmpty(kind) || string.IsNullOrEmpty(name)) return 0;
            var fields = Fields(kind);
            if (fields.TryGetValue(name, out var value)) return value;
            var loose = fields.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase));
            if (loose.Key != null) return loose.Value;
            if (string.Equals(kind, "id", StringComparison.OrdinalIgnoreCase))
                lock (Gate) return _syntheticIds.TryGetValue(name, out var synthetic) ? synthetic : 0;
            return 0;
        }

        internal static string GetName(string kind, int value)
        {
            var name = Fields(kind).FirstOrDefault(p => p.Value == value).Key;
            if (name != null || !string.Equals(kind, "id", StringComparison.OrdinalIgnoreCase)) return name;
            lock (Gate) return _syntheticIds.FirstOrDefault(p => p.Value == value).Key;
        }

        // "@+id/name", "@id/name" or "@android:id/name": the Resource.Id value, else a stable synthetic id.
        internal static int IdFromReference(string reference)
        {
            if (string.IsNullOrEmpty(reference)) return View.NoId;
            var name = reference.Substring(reference.IndexOf('/') + 1);
            var id = GetId("Id", name);
            if (id != 0) return id;
            lock (Gate)
            {
                if (!_syntheticIds.TryGetValue(name, out id))
                {
                    id = SyntheticIdBase + _syntheticIds.Count;
                    _syntheticIds[name] = id;
                }
                return id;
            }
        }

        // ---- files ----

        private static List<string> ResourceDirectories()
        {
            var dirs = new List<string>();
            var assembly = AppAssembly;
            if (assembly != null && !string.IsNullOrEmpty(assembly.Location))
                dirs.Add(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(assembly.Location), "Resources"));
            dirs.Add(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources"));
            return dirs.Select(System.IO.Path.GetFullPath).Distinct().Where(Directory.Exists).ToList();
        }

        private static IEnumerable<string> SubFolders(string folder)
            => ResourceDirectories().SelectMany(dir => Directory.EnumerateDirectories(dir)
                .Where(d => string.Equals(System.IO.Path.GetFileName(d), folder, StringComparison.OrdinalIgnoreCase)));

        private static bool IsXml(string file)
            => file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".axml", StringComparison.OrdinalIgnoreCase);

        internal static XDocument LoadXml(string folder, string kind, int id)
        {
            var name = GetName(kind, id)
                       ?? throw new Resources.NotFoundException($"Resource ID #0x{id:x} is not a field of the app's Resource.{kind}");
            return LoadXml(folder, name);
        }

        internal static XDocument LoadXml(string folder, string name)
        {
            var path = SubFolders(folder)
                .SelectMany(Directory.EnumerateFiles)
                .FirstOrDefault(f => IsXml(f) && string.Equals(System.IO.Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            if (path == null)
                throw new Resources.NotFoundException($"No Resources/{folder}/{name}.xml beside the app (looked in: {string.Join(", ", ResourceDirectories().DefaultIfEmpty("no Resources folder found"))})");
            try
            {
                return XDocument.Load(path);
            }
            catch (XmlException e)
            {
                throw new InvalidOperationException($"{path}: {e.Message}", e);
            }
        }

        private static (Dictionary<string, string> Strings, Dictionary<string, string> Colors) Values()
        {
            var files = SubFolders("values").SelectMany(Directory.EnumerateFiles).Where(IsXml).OrderBy(f => f, StringComparer.Ordinal).ToList();
            var key = string.Join("|", files);
            lock (Gate)
            {
                if (_values.TryGetValue(key, out var known)) return known;
                var strings = new Dictionary<string, string>();
                var colors = new Dictionary<string, string>();
                foreach (var file in files)
                {
                    XDocument doc;
                    try { doc = XDocument.Load(file); }
                    catch (XmlException e) { throw new InvalidOperationException($"{file}: {e.Message}", e); }
                    foreach (var element in doc.Root?.Elements() ?? Enumerable.Empty<XElement>())
                    {
                        var name = (string)element.Attribute("name");
                        if (name == null) continue;
                        if (element.Name.LocalName == "string") strings[name] = Unescape(element.Value);
                        else if (element.Name.LocalName == "color") colors[name] = element.Value.Trim();
                    }
                }
                return _values[key] = (strings, colors);
            }
        }

        internal static string GetString(string name)
        {
            var strings = Values().Strings;
            for (var depth = 0; depth < 10 && name != null; depth++)
            {
                if (!strings.TryGetValue(name, out var value)) return null;
                if (!value.StartsWith("@string/", StringComparison.Ordinal)) return value;
                name = value.Substring("@string/".Length);
            }
            return null;
        }

        // "@string/x" -> the string; other text as it is.
        internal static string Text(string value)
            => value != null && value.StartsWith("@string/", StringComparison.Ordinal) ? GetString(value.Substring(8)) ?? value : value;

        internal static Color? GetColor(string name)
        {
            var colors = Values().Colors;
            for (var depth = 0; depth < 10 && name != null; depth++)
            {
                if (!colors.TryGetValue(name, out var value)) return null;
                if (!value.StartsWith("@color/", StringComparison.Ordinal))
                {
                    try { return Color.ParseColor(value); }
                    catch (ArgumentException) { return null; }
                }
                name = value.Substring("@color/".Length);
            }
            return null;
        }

        private static string Unescape(string raw)
        {
            var text = raw.Trim();
            if (text.Length >= 2 && text[0] == '"' && text[^1] == '"') text = text.Substring(1, text.Length - 2);
            var sb = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\' || i + 1 == text.Length)
                {
                    sb.Append(text[i]);
                    continue;
                }
                var c = text[++i];
                sb.Append(c switch { 'n' => '\n', 't' => '\t', _ => c });
            }
            return sb.ToString();
        }

        internal static int ColorPrimaryId
        {
            get
            {
                var id = GetId("Color", "colorPrimary");
                return id != 0 ? id : DefaultColorPrimaryId;
            }
        }

        internal static Color PrimaryColor => GetColor("colorPrimary") ?? Color.ParseColor("#3F51B5");

        // ---- manifest ----

        private static XElement Manifest()
        {
            var dirs = new List<string>();
            var assembly = AppAssembly;
            if (assembly != null && !string.IsNullOrEmpty(assembly.Location)) dirs.Add(System.IO.Path.GetDirectoryName(assembly.Location));
            dirs.Add(AppContext.BaseDirectory);
            var path = dirs.SelectMany(d => new[] { System.IO.Path.Combine(d, "AndroidManifest.xml"), System.IO.Path.Combine(d, "Properties", "AndroidManifest.xml") })
                .FirstOrDefault(File.Exists);
            if (path == null) return null;
            try { return XDocument.Load(path).Root; }
            catch (XmlException) { return null; }
        }

        internal static string PackageName => (string)Manifest()?.Attribute("package") ?? DefaultPackage;

        internal static bool HasProvider(string authority)
            => Manifest()?.Descendants("provider").Any(p => (string)p.Attribute(XName.Get("authorities", AndroidNs)) == authority) == true;

        internal static string VersionName
        {
            get
            {
                var fromManifest = (string)Manifest()?.Attribute(XName.Get("versionName", AndroidNs));
                if (fromManifest != null) return fromManifest;
                var assembly = AppAssembly;
                var informational = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrEmpty(informational)) return informational.Split('+')[0];
                return assembly?.GetName().Version?.ToString(3) ?? "1.0";
            }
        }

        internal static int VersionCode
            => int.TryParse((string)Manifest()?.Attribute(XName.Get("versionCode", AndroidNs)), out var code) ? code : 1;
    }

    // The attributes of one element of a layout file.
    internal sealed class XmlAttributeSet : IAttributeSet
    {
        private readonly List<XAttribute> _attributes;

        internal XmlAttributeSet(XElement element) => _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();

        public int AttributeCount => _attributes.Count;
        public string GetAttributeName(int index) => _attributes[index].Name.LocalName;
        public string GetAttributeValue(int index) => _attributes[index].Value;

        public string GetAttributeValue(string namespaceUri, string attribute)
            => _attributes.FirstOrDefault(a => a.Name.LocalName == attribute && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
    }

    // Element name -> view class. Dotted names are full type names (namespace compared without regard to case,
    // "com.google.android.material." standing for Google.Android.Material.); short names are looked for in
    // Android.Widget, Android.Views and Android.Webkit, then among the AndroidX / Material views.
    internal static class ViewTypes
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, Type> _byFullName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, List<Type>> _byName = new Dictionary<string, List<Type>>(StringComparer.Ordinal);
        private static readonly HashSet<Assembly> _indexed = new HashSet<Assembly>();
        private static readonly string[] ShortNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };

        internal static Type Resolve(string name)
        {
            lock (Gate)
            {
                Index();
                if (name.Contains('.'))
                {
                    foreach (var candidate in new[] { name, Rewrite(name) })
                        if (candidate != null && _byFullName.TryGetValue(candidate, out var type)) return type;
                    return null;
                }
                if (!_byName.TryGetValue(name, out var types)) return null;
                return ShortNamespaces.Select(ns => types.FirstOrDefault(t => t.Namespace == ns)).FirstOrDefault(t => t != null)
                       ?? types.FirstOrDefault(t => t.Namespace != null && (t.Namespace.StartsWith("Android", StringComparison.Ordinal)
                                                                             || t.Namespace.StartsWith("Google.Android", StringComparison.Ordinal)))
                       ?? types[0];
            }
        }

        private static string Rewrite(string name)
        {
            if (name.StartsWith("com.google.android.material.", StringComparison.OrdinalIgnoreCase))
                return "Google.Android.Material." + name.Substring("com.google.android.material.".Length);
            if (name.StartsWith("com.", StringComparison.OrdinalIgnoreCase)) return name.Substring(4);
            return null;
        }

        private static void Index()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || ResourceTable.IsFramework(assembly) || !_indexed.Add(assembly)) continue;
                foreach (var type in ResourceTable.SafeTypes(assembly))
                {
                    if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters || !typeof(View).IsAssignableFrom(type)) continue;
                    _byFullName.TryAdd(type.FullName.Replace('+', '.'), type);
                    if (!_byName.TryGetValue(type.Name, out var list)) _byName[type.Name] = list = new List<Type>();
                    list.Add(type);
                }
            }
        }
    }
}
