/*
 * Reads machine details through WMI: system type, operating system name, MAC addresses, processor
 * ID and a local IPv4 address. Most lookups loop over every instance, keep the last value, and
 * return "unknown" on any failure. The two local-network lookups skip adapters whose service name
 * matches a fixed list of substrings. GetLocalIP returns null when nothing remains and lets WMI
 * errors propagate, while GetLocalMAC keeps the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Security.Policy;

namespace Jalbetor.Windows
{
    public class GetHardwareInfo
    {
        /// <summary>
        /// 获得本机设备类型
        /// </summary>
        /// <returns></returns>
        public static string GetSystemType()
        {
            try
            {
                string type = string.Empty;
                ManagementClass theMachineClass = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection theMachineObjects = theMachineClass.GetInstances();
                foreach (ManagementObject obj in theMachineObjects)
                {
                    // Every instance overwrites type, so the last one wins; an empty collection
                    // returns an empty string.
                    type = obj["SystemType"].ToString();
                }
                return type;
            }
            catch
            {
                return "unknown";
            }

        }

        /// <summary>
        /// 获得本机系统信息
        /// </summary>
        /// <returns></returns>
        public static string GetSystemName()
        {
            try
            {
                string version = string.Empty;
                // 方法1
                ManagementObjectSearcher mosVersion = new ManagementObjectSearcher("root\\CIMV2", "SELECT PartComponent FROM Win32_SystemOperatingSystem");
                foreach (ManagementObject obj in mosVersion.Get())
                {
                    // This PartComponent value survives only if the Caption query below yields no
                    // rows; otherwise the Caption of the last operating system instance is
                    // returned.
                    version = obj["PartComponent"].ToString();
                }
                // 方法2
                ManagementObjectSearcher mosCaption = new ManagementObjectSearcher("root\\CIMV2", "SELECT Caption FROM Win32_OperatingSystem");
                foreach (ManagementObject obj in mosCaption.Get())
                {
                    version = obj["Caption"].ToString();
                }

                return version;
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>
        /// 获得本机Mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacID()
        {
            try
            {
                string mac = string.Empty;
                ManagementClass theMachineClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection theMachineObjects = theMachineClass.GetInstances();
                foreach (ManagementObject obj in theMachineObjects)
                {
                    // A null IPEnabled makes the cast throw, which returns "unknown" for the whole
                    // call rather than skipping the adapter.
                    if ((bool)obj["IPEnabled"] == true)
                    {
                        // The last IP-enabled adapter in enumeration order wins.
                        mac = obj["MacAddress"].ToString();
                    }
                }
                return mac;
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>
        /// 获得本机CPU地址
        /// </summary>
        /// <returns></returns>
        public static string GetCpuID()
        {
            try
            {
                string cpuInfo = string.Empty;
                ManagementClass theMachineClass = new ManagementClass("Win32_Processor");
                ManagementObjectCollection theMachineObjects = theMachineClass.GetInstances();
                foreach (ManagementObject obj in theMachineObjects)
                {
                    // With several processors, the last one's ID is kept; a null ProcessorId
                    // throws on ToString and gives "unknown". Licencer hashes this value into the
                    // user ID.
                    cpuInfo = obj.Properties["ProcessorId"].Value.ToString();
                }
                return cpuInfo;
            }
            catch
            {
                return "unknown";
            }
        }

        public static string GetLocalIP()
        {
            // This method has no try, so WMI errors and a failed IPEnabled cast throw to the
            // caller.
            List<string> ipAddresses = new List<string>();

            ManagementClass theMachineClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection theMachineObjects = theMachineClass.GetInstances();

            foreach (ManagementObject item in theMachineObjects)
            {
                // A null service name becomes empty, so such adapters pass the name filter.
                var serviceName = item["ServiceName"] as string ?? "";
                //过滤掉VMware虚拟网卡
                if ((bool)item["IPEnabled"] && !serviceName.ToLower().Contains("vmnetadapter")
                    && !serviceName.ToLower().Contains("ppoe") && !serviceName.ToLower().Contains("bthpan")
                      && !serviceName.ToLower().Contains("tapvpn") && !serviceName.ToLower().Contains("ndisip")
                      && !serviceName.ToLower().Contains("sinforvnic"))
                {
                    string[] address = item["IPAddress"] as string[];
                    if (address != null)
                    {
                        Regex regex = new Regex(@"\d\.");
                        foreach (string ip in address)
                        {
                            if (ip != "0.0.0.0" && (regex.IsMatch(ip)))
                            {
                                ipAddresses.Add(ip);
                            }
                        }
                    }

                    item.Dispose();
                }
            }

            theMachineObjects.Dispose();
            theMachineClass.Dispose();

            if (ipAddresses.Count > 0)
            {//确保只返回一个
                // Returns the first address of the first adapter that passed, in WMI enumeration
                // order.
                return ipAddresses[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取本地Mac地址信息
        /// </summary>
        /// <returns></returns>
        public static string GetLocalMAC()
        {
            try
            {
                ManagementObjectSearcher searcher
                    = new ManagementObjectSearcher("SELECT * FROM Win32_NetWorkAdapterConfiguration");
                string mac = null;
                foreach (ManagementObject mo in searcher.Get())
                {
                    try
                    {
                        // Unlike in GetLocalIP, a null service name here throws at ToLower, and
                        // the inner catch skips that adapter.
                        var serviceName = mo["ServiceName"] as string;
                        if (!(bool)mo["IPEnabled"])
                        {
                            continue;
                        }

                        //过滤掉VMware虚拟网卡
                        if (serviceName.ToLower().Contains("vmnetadapter")
                              || serviceName.ToLower().Contains("ppoe")
                              || serviceName.ToLower().Contains("bthpan")
                              || serviceName.ToLower().Contains("tapvpn")
                              || serviceName.ToLower().Contains("ndisip")
                              || serviceName.ToLower().Contains("sinforvnic")
                              )
                        {
                            continue;
                        }
                        if (mo["IPEnabled"].ToString().ToLower() == "true")
                        {
                            mac = mo["MacAddress"].ToString().Trim();
                            // Stops at the first IP-enabled adapter that passes the filter and
                            // keeps its MAC trimmed.
                            break;
                        }
                        else
                        {
                            mac = "";
                        }
                    }
                    catch { }
                }

                // Null when no adapter qualified, empty string when the query itself failed.
                return mac;
            }
            catch { return ""; }
        }
    }
}
