// Stand-in for Xamarin.Essentials (not served by any registry here): Browser, DeviceInfo, AppInfo and an empty
// Permissions class; device facts come from this machine.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            // Only prints the URI to the console and returns a completed task, whereas
            // Xamarin.Essentials opens the address in a browser.
            Console.WriteLine($"[browser] {uri}");
            return Task.CompletedTask;
        }
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;
        public DevicePlatform(string name) => _name = name;
        public override string ToString() => _name ?? "Unknown";
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _name;
        public DeviceIdiom(string name) => _name = name;
        public override string ToString() => _name ?? "Unknown";
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
        public static string Model => ReadDmi("product_name") ?? RuntimeInformation.OSArchitecture.ToString();
        public static string Manufacturer => ReadDmi("sys_vendor") ?? "Unknown";
        public static Version Version => Environment.OSVersion.Version;

        public static DevicePlatform Platform => new DevicePlatform(
            OperatingSystem.IsLinux() ? "Linux" : OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "macOS" : "Unknown");

        /// <summary>
        /// Always reports Desktop, whereas Xamarin.Essentials reports the idiom of the device the
        /// app runs on, such as phone or tablet.
        /// </summary>
        public static DeviceIdiom Idiom => new DeviceIdiom("Desktop");

        public static DeviceType DeviceType
        {
            get
            {
                try { return File.ReadAllText("/proc/cpuinfo").Contains(" hypervisor") ? DeviceType.Virtual : DeviceType.Physical; }
                catch (Exception) { return DeviceType.Unknown; }
            }
        }

        private static string ReadDmi(string name)
        {
            try
            {
                var value = File.ReadAllText("/sys/devices/virtual/dmi/id/" + name).Trim();
                return value.Length > 0 ? value : null;
            }
            catch (Exception) { return null; }
        }
    }

    public static class AppInfo
    {
        public static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
    }

    // Imported with `using static`; nothing in it is used.
    public static class Permissions
    {
    }
}
