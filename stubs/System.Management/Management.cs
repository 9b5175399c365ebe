// WMI 替身：非 Windows 下代替 System.Management，只有 GetHardwareInfo 用到的成员，由本机信息作答
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string _className;

        public ManagementClass(string path)
        {
            _className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Wmi.Query(_className));
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas ManagementClass in System.Management releases
        /// its WMI object.
        /// </summary>
        public void Dispose() { }
    }

    public class ManagementObjectSearcher
    {
        private readonly string _className;

        public ManagementObjectSearcher(string query) : this("root\\CIMV2", query) { }

        /// <summary>
        /// The scope is ignored, and only the class name after FROM is kept from the query. A WHERE
        /// clause therefore filters nothing, and Get returns every instance. System.Management runs
        /// the full query in the given scope.
        /// </summary>
        public ManagementObjectSearcher(string scope, string query)
        {
            //FROM 之后的词即类名
            _className = Regex.Match(query, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Wmi.Query(_className));
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            _items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void Dispose() { }
    }

    public class ManagementObject : IDisposable
    {
        internal ManagementObject(Dictionary<string, object> values)
        {
            Properties = new PropertyDataCollection(values);
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }

        public PropertyDataCollection Properties { get; }

        public void Dispose() { }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> _values;

        internal PropertyDataCollection(Dictionary<string, object> values)
        {
            _values = values;
        }

        public PropertyData this[string propertyName]
        {
            // An unknown property name throws KeyNotFoundException here, while System.Management
            // throws ManagementException.
            get { return new PropertyData(_values[propertyName]); }
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    //按类名由本机信息生成实例
    internal static class Wmi
    {
        internal static List<ManagementObject> Query(string className)
        {
            switch (className.ToLowerInvariant())
            {
                case "win32_processor":
                    return One("ProcessorId", ProcessorId());
                case "win32_computersystem":
                    return One("SystemType", SystemType());
                case "win32_operatingsystem":
                    return One("Caption", OsRelease("PRETTY_NAME"));
                case "win32_systemoperatingsystem":
                    return One("PartComponent", "\\\\" + Environment.MachineName + "\\root\\cimv2:Win32_OperatingSystem=@");
                case "win32_networkadapterconfiguration":
                    return NetworkInterface.GetAllNetworkInterfaces().Select(Adapter).ToList();
                default:
                    throw new NotSupportedException(className);
            }
        }

        private static List<ManagementObject> One(string name, object value)
        {
            return new List<ManagementObject> { new ManagementObject(new Dictionary<string, object> { { name, value } }) };
        }

        //由 /proc/cpuinfo 中标识处理器型号的字段组成
        private static string ProcessorId()
        {
            string[] keys = { "vendor_id", "cpu family", "model", "stepping", "CPU implementer", "CPU architecture", "CPU variant", "CPU part", "CPU revision" };
            var fields = File.ReadLines("/proc/cpuinfo").TakeWhile(l => l.Trim() != "")
                .Select(l => l.Split(new[] { ':' }, 2)).Where(p => p.Length == 2 && keys.Contains(p[0].Trim()))
                .Select(p => p[1].Trim().Replace("0x", "").ToUpperInvariant());
            return string.Join("", fields);
        }

        private static string SystemType()
        {
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X64: return "x64-based PC";
                case Architecture.X86: return "X86-based PC";
                case Architecture.Arm64: return "ARM64-based PC";
                default: return "ARM-based PC";
            }
        }

        private static string OsRelease(string key)
        {
            string line = File.ReadLines("/etc/os-release").First(l => l.StartsWith(key + "="));
            return line.Substring(key.Length + 1).Trim('"');
        }

        private static ManagementObject Adapter(NetworkInterface nic)
        {
            string[] addresses = nic.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString()).ToArray();
            return new ManagementObject(new Dictionary<string, object>
            {
                { "ServiceName", nic.Name },
                { "IPEnabled", nic.OperationalStatus == OperationalStatus.Up && addresses.Length > 0 && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback },
                { "MacAddress", string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))) },
                { "IPAddress", addresses }
            });
        }
    }
}
