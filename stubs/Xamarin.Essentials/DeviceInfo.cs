// Stand-in for the Xamarin.Essentials package (1.8.1): DeviceInfo (a physical Android tablet) and AppInfo.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// Platform, Idiom, DeviceType and Version are fixed values here; Xamarin.Essentials reads
        /// them from the running device.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Tablet;

        public static DeviceType DeviceType => DeviceType.Physical;

        public static Version Version => new Version(10, 0);

        public static string VersionString => "10";
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Only Android and UWP are defined here, and only Phone and Tablet below; the library
        /// defines further platforms and idioms such as iOS and Desktop.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public bool Equals(DevicePlatform other) => name == other.name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string name;

        private DeviceIdiom(string name)
        {
            this.name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => name == other.name;

        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);

        public override int GetHashCode() => name?.GetHashCode() ?? 0;

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    /// <summary>Read from the entry assembly (the device stand-in's program): its name and version.</summary>
    public static class AppInfo
    {
        private static Assembly App => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string Name => App.GetName().Name;

        public static string PackageName => App.GetName().Name;

        public static string VersionString => App.GetName().Version.ToString(3);

        public static string BuildString => App.GetName().Version.Revision.ToString();
    }
}
