// Stand-in for the Windows registry (Microsoft.Win32.Registry, RegistryKey), which .NET on Linux
// cannot use. Keys are folders under $REGISTRY_ROOT (default ~/.registry), one per hive
// (HKEY_LOCAL_MACHINE, HKEY_CURRENT_USER); a value is a file named after it holding its text.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Win32
{
    public static class Registry
    {
        public static RegistryKey LocalMachine => RegistryKey.OpenHive("HKEY_LOCAL_MACHINE");
        public static RegistryKey CurrentUser => RegistryKey.OpenHive("HKEY_CURRENT_USER");
    }

    public sealed class RegistryKey : IDisposable
    {
        private readonly string _folder;
        private readonly bool _writable;

        private RegistryKey(string folder, bool writable)
        {
            _folder = folder;
            _writable = writable;
        }

        /// <summary>
        /// A hive always holds its Software key, as on Windows.
        /// </summary>
        internal static RegistryKey OpenHive(string hive)
        {
            string root = Environment.GetEnvironmentVariable("REGISTRY_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".registry");
            string folder = Path.Combine(root, hive);
            Directory.CreateDirectory(Path.Combine(folder, "Software"));
            return new RegistryKey(folder, true);
        }

        private string SubPath(string name)
        {
            return Path.Combine(new[] { _folder }.Concat(name.Split('\\', StringSplitOptions.RemoveEmptyEntries)).ToArray());
        }

        public RegistryKey OpenSubKey(string name, bool writable = false)
        {
            string folder = SubPath(name);
            return Directory.Exists(folder) ? new RegistryKey(folder, writable) : null;
        }

        public RegistryKey CreateSubKey(string name)
        {
            if (!_writable)
                throw new UnauthorizedAccessException("Cannot write to the registry key.");
            string folder = SubPath(name);
            Directory.CreateDirectory(folder);
            return new RegistryKey(folder, true);
        }

        public string[] GetSubKeyNames()
        {
            return Directory.GetDirectories(_folder).Select(Path.GetFileName).ToArray();
        }

        public object GetValue(string name, object defaultValue = null)
        {
            string file = Path.Combine(_folder, name);
            return File.Exists(file) ? File.ReadAllText(file) : defaultValue;
        }

        public void SetValue(string name, object value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (!_writable)
                throw new UnauthorizedAccessException("Cannot write to the registry key.");
            // Every value is stored as its text, so GetValue returns a string even for an int,
            // whereas the registry keeps the type and returns an int for a DWORD.
            File.WriteAllText(Path.Combine(_folder, name), value.ToString());
        }

        public void Dispose()
        {
        }
    }
}
