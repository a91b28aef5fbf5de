// Stand-in for WMI (System.Management): Win32_BIOS and Win32_ComputerSystemProduct read from
// /sys/class/dmi/id; a query gives no object where that folder is absent.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private const string Dmi = "/sys/class/dmi/id";
        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            if (Directory.Exists(Dmi))
            {
                // Only the end of the query is matched, so a WHERE clause after the class name
                // gives no object here, while WMI evaluates the whole WQL query.
                if (_query.EndsWith("Win32_BIOS"))
                    objects.Add(new ManagementObject(new Dictionary<string, string> { { "SMBIOSBIOSVersion", "bios_version" }, { "SerialNumber", "product_serial" } }));
                if (_query.EndsWith("Win32_ComputerSystemProduct"))
                    objects.Add(new ManagementObject(new Dictionary<string, string> { { "Name", "product_name" } }));
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, string> _files;

        internal ManagementObject(Dictionary<string, string> files)
        {
            _files = files;
        }

        public object this[string propertyName]
        {
            get
            {
                string file = Path.Combine("/sys/class/dmi/id", _files[propertyName]);
                return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
            }
        }
    }
}
