/*
 * Tests that check GetHardwareInfo against this machine's own data, read from /etc/os-release and
 * NetworkInterface. They also exercise AppCheck, the WindowFlash extension and the Win32API window
 * helpers. The last test only calls the window helpers on a shown form and checks no results.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Jalbetor.WinForm;
using Jalbetor.Windows;
using Xunit;

namespace Jalbetor.Tests
{
    public class WindowsTests
    {
        [Fact]
        public void HardwareInfoIsThisMachines()
        {
            // Only ARM64 and x64 machines are expected here; any other architecture fails.
            Assert.Equal(RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "ARM64-based PC" : "x64-based PC", GetHardwareInfo.GetSystemType());
            // Split('=')[1] takes the text after the first equals sign, and Trim removes the
            // surrounding quotes.
            string prettyName = File.ReadLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Split('=')[1].Trim('"');
            Assert.Equal(prettyName, GetHardwareInfo.GetSystemName());
            Assert.NotEqual("unknown", GetHardwareInfo.GetCpuID());
            Assert.NotEmpty(GetHardwareInfo.GetCpuID());
            //启用的网卡：已连接、有地址、非回环
            var nics = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetIPProperties().UnicastAddresses.Count > 0).ToList();
            var macs = nics.Select(n => string.Join(":", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")))).ToList();
            // Both MAC results must belong to an enabled adapter and use colon-separated uppercase
            // hex pairs, as in 0A:1B:2C:3D:4E:5F.
            Assert.Contains(GetHardwareInfo.GetMacID(), macs);
            Assert.Contains(GetHardwareInfo.GetLocalMAC(), macs);
            var ips = nics.SelectMany(n => n.GetIPProperties().UnicastAddresses).Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            // Only IPv4 addresses are accepted as the local IP.
            Assert.Contains(GetHardwareInfo.GetLocalIP(), ips.Select(a => a.Address.ToString()));
        }

        [Fact]
        public void AppIsActiveOnSecondCheck()
        {
            //首次检测的线程结束并回收后，互斥量仍在
            Thread first = new Thread(() => AppCheck.CheckAppIsActive());
            first.Start();
            first.Join();
            // Collecting and running finalizers ensures that no finalizer of the first check's
            // objects runs later; the mutex must still be held afterwards.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.True(AppCheck.CheckAppIsActive());
        }

        [Fact]
        public void AdminCheckMatchesUser()
        {
            // Administrator here means running as root.
            Assert.Equal(Environment.UserName == "root", AppCheck.CheckRunAsAdmin());
            //已是管理员时不重启
            if (AppCheck.CheckRunAsAdmin()) AppCheck.RunAppWithAdmin();
        }

        [Fact]
        public void FileIsOccupiedOnlyWhenItCannotBeOpened()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "free");
            Assert.False(AppCheck.FileIsOccupied(path));
            File.Delete(path);
            // After deletion the path cannot be opened, and the test expects that to count as
            // occupied rather than to throw.
            Assert.True(AppCheck.FileIsOccupied(path));
        }

        [Fact]
        public void WindowEffectsRunOnRealForm()
        {
            // The form is shown so that its handle exists, and disposing it afterwards closes it.
            using (Form form = new Form())
            {
                form.Show();
                form.WindowFlash();
                Win32API.MoveControl(form.Handle);
                Win32API.SetShadowWithForm(form.Handle);
                Win32API.SetTransparency(form.Handle);
                Win32API.EnableFrostedGlass(form.Handle);
            }
        }
    }
}
