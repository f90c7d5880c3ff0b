// Stand-in for Android's resource system (the .NET Android workload can't be had here): Resource class and XML files.
// Conventions:
// - The Resource class is <assembly name>.Resource in the app's assembly (the assembly of the launched activity or
//   of the MvvmCross setup). Its nested classes (Layout, Id, Menu, String...) hold int constants.
// - A layout/menu id is turned into its field name, and the file is Resources/<folder>/<name>.xml beside the app's
//   assembly, as is AndroidManifest.xml.
// - Strings come from every Resources/values/*.xml (<string name="...">).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Content.Res
{
    internal static class ResourceTable
    {
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
        // The theme's colorPrimary (the app declares no colours).
        internal const int ColorPrimaryId = 0x7f060000;
        internal static readonly Color PrimaryColor = new Color(0x3F, 0x51, 0xB5);

        private static readonly object Gate = new object();
        private static Assembly _appAssembly;
        private static readonly Dictionary<string, Dictionary<string, int>> _fields = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Dictionary<string, string>> _strings = new Dictionary<string, Dictionary<string, string>>();

        internal static void SetAppAssembly(Assembly assembly)
        {
            lock (Gate)
            {
                if (_appAssembly == assembly) return;
                _appAssembly = assembly;
                _fields.Clear();
            }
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

        // name -> value of the int fields of Resource.<kind> ("Id", "Layout", "String"...).
        private static Dictionary<string, int> Fields(string kind)
        {
            lock (Gate)
            {
                if (_fields.TryGetValue(kind, out var known)) return known;
                var map = new Dictionary<string, int>();
                var nested = _appAssembly.GetType(_appAssembly.GetName().Name + ".Resource")?.GetNestedTypes()
                    .FirstOrDefault(n => string.Equals(n.Name, kind, StringComparison.OrdinalIgnoreCase));
                if (nested != null)
                {
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        map[field.Name] = (int)field.GetValue(null);
                }
                return _fields[kind] = map;
            }
        }

        // 0 when unknown; the name is matched without regard to case ("@layout/menu_item" in a layout).
        internal static int GetId(string kind, string name)
        {
            var fields = Fields(kind);
            if (fields.TryGetValue(name, out var value)) return value;
            return fields.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        internal static string GetName(string kind, int value) => Fields(kind).FirstOrDefault(p => p.Value == value).Key;

        // "@+id/name" or "@id/name": the Resource.Id value.
        internal static int IdFromReference(string reference) => GetId("Id", reference.Substring(reference.IndexOf('/') + 1));

        // ---- files ----

        private static string AppDirectory => System.IO.Path.GetDirectoryName(_appAssembly.Location);

        internal static XDocument LoadXml(string folder, string kind, int id)
        {
            var name = GetName(kind, id)
                       ?? throw new Resources.NotFoundException($"Resource ID #0x{id:x} is not a field of the app's Resource.{kind}");
            var path = System.IO.Path.Combine(AppDirectory, "Resources", folder, name + ".xml");
            if (!File.Exists(path)) throw new Resources.NotFoundException($"No {path}");
            return XDocument.Load(path);
        }

        internal static string GetString(string name)
        {
            var files = Directory.GetFiles(System.IO.Path.Combine(AppDirectory, "Resources", "values"), "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToList();
            var key = string.Join("|", files);
            Dictionary<string, string> strings;
            lock (Gate)
            {
                if (!_strings.TryGetValue(key, out strings))
                    _strings[key] = strings = files.SelectMany(f => XDocument.Load(f).Root.Elements("string"))
                        .ToDictionary(e => (string)e.Attribute("name"), e => e.Value);
            }
            return strings.TryGetValue(name, out var value) ? value : null;
        }

        // ---- manifest ----

        private static XElement Manifest() => XDocument.Load(System.IO.Path.Combine(AppDirectory, "AndroidManifest.xml")).Root;

        internal static string PackageName => (string)Manifest().Attribute("package");

        internal static bool HasProvider(string authority)
            => Manifest().Descendants("provider").Any(p => (string)p.Attribute(XName.Get("authorities", AndroidNs)) == authority);

        internal static string VersionName => (string)Manifest().Attribute(XName.Get("versionName", AndroidNs));
    }

    // The attributes of one element of a layout file.
    internal sealed class XmlAttributeSet : IAttributeSet
    {
        private readonly List<XAttribute> _attributes;

        internal XmlAttributeSet(XElement element) => _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();

        public string GetAttributeValue(string namespaceUri, string attribute)
            => _attributes.FirstOrDefault(a => a.Name.LocalName == attribute && (namespaceUri == null || a.Name.NamespaceName == namespaceUri))?.Value;
    }

    // Element name -> view class: a dotted name is the full type name, a short one a class of Android.Widget.
    internal static class ViewTypes
    {
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, Type> _byFullName = new Dictionary<string, Type>();
        private static readonly HashSet<Assembly> _indexed = new HashSet<Assembly>();

        internal static Type Resolve(string name)
        {
            lock (Gate)
            {
                Index();
                return _byFullName.TryGetValue(name.Contains('.') ? name : "Android.Widget." + name, out var type) ? type : null;
            }
        }

        private static void Index()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || ResourceTable.IsFramework(assembly) || !_indexed.Add(assembly)) continue;
                foreach (var type in ResourceTable.SafeTypes(assembly))
                {
                    if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && typeof(View).IsAssignableFrom(type))
                        _byFullName.TryAdd(type.FullName, type);
                }
            }
        }
    }
}
