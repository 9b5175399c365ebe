/*
 * xUnit tests of Licencer, each against a fresh temporary directory that Dispose deletes. Licence
 * files are written with BinarySerializerXOR into the folder named by Licencer._fileDirection
 * under that directory. Calls that open modal windows go through Dialogs.Run so that they return,
 * and the windows they showed can be checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Jalbetor.License;
using Jalbetor.Serializer;
using Jalbetor.Windows;
using Xunit;

namespace Jalbetor.Tests
{
    public class LicencerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own random directory.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private string LicDir => Path.Combine(_dir, Licencer._fileDirection);

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        //另一台设备的许可证
        private static string SaveOtherDeviceLic(string dir)
        {
            string path = Path.Combine(dir, "other.zip");
            // The RegID is not this machine's user ID. LastRunTime is set in the past, so a later
            // run-time update can be seen in the saved file.
            LicInfo info = new LicInfo("OTHER-DEVICE", "Test", DateTime.MaxValue, "", "") { LastRunTime = new DateTime(2020, 1, 1) };
            BinarySerializerXOR.SaveToBinaryFileXOR(path, info);
            return path;
        }

        private static string Md5(string text)
        {
            // Each byte is formatted with X, not X2, so bytes below 0x10 give a single digit:
            // bytes 0x0A,0xFF give AFF. The assertions expect Licencer's IDs in this same form.
            return string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X")));
        }

        [Fact]
        public void NoLicenceFileGivesNoLicErr()
        {
            Licencer licencer = new Licencer(_dir);
            Assert.Equal(Licencer.LicCodes.NoLicErr, licencer.LicCode);
            // Even with no licence file, Lic is not null; it carries the tag Err.
            Assert.Equal("Err", licencer.Lic.Tag);
            //没有许可证文件时不写入运行时间
            licencer.UpdateLicRunTime();
            Assert.Empty(Directory.GetFiles(LicDir));
            //不是许可证的文件
            File.WriteAllText(Path.Combine(LicDir, "bad.zip"), "not a licence");
            // The file is written after construction, yet LicCode is still NoLicErr, not LicIdErr.
            // A file that cannot be read as a licence counts as no licence.
            Assert.Equal(Licencer.LicCodes.NoLicErr, licencer.LicCode);
        }

        [Fact]
        public void OtherDeviceLicenceGivesLicIdErr()
        {
            Licencer licencer = new Licencer(_dir);
            SaveOtherDeviceLic(LicDir);
            // The licencer is built before the file is saved, so LicCode must look at the folder
            // when read, not only at construction.
            Assert.Equal(Licencer.LicCodes.LicIdErr, licencer.LicCode);
        }

        [Fact]
        public void LoadLicFromFileRefusesOtherDeviceAndNonLicence()
        {
            Licencer licencer = new Licencer(_dir);
            // A file already in the licence folder shows whether a refused load touches existing
            // content.
            string old = Path.Combine(LicDir, "old.zip");
            File.WriteAllText(old, "old");
            string other = SaveOtherDeviceLic(_dir);
            string bad = Path.Combine(_dir, "bad.zip");
            File.WriteAllText(bad, "not a licence");
            bool otherLoaded = true, badLoaded = true;
            var shown = Dialogs.Run(() =>
            {
                otherLoaded = licencer.LoadLicFromFile(other);
                badLoaded = licencer.LoadLicFromFile(bad);
            });
            // Each load must fail with one warning window. Neither file may be copied into the
            // licence folder, and old.zip must keep its content.
            Assert.False(otherLoaded);
            Assert.False(badLoaded);
            Assert.Equal(2, shown.Count(s => s.StartsWith("警告")));
            Assert.Equal(new[] { old }, Directory.GetFiles(LicDir));
            Assert.Equal("old", File.ReadAllText(old));
        }

        [Fact]
        public void UpdateLicRunTimeWritesRunTime()
        {
            Licencer licencer = new Licencer(_dir);
            string path = SaveOtherDeviceLic(LicDir);
            // CheckLicense runs first. The test then expects UpdateLicRunTime to write the current
            // time into that file, even though its ID belongs to another device.
            licencer.CheckLicense();
            DateTime before = DateTime.Now;
            licencer.UpdateLicRunTime();
            LicInfo saved = (LicInfo)BinarySerializerXOR.LoadBinaryFileXOR(path);
            Assert.InRange(saved.LastRunTime, before, DateTime.Now);
        }

        [Fact]
        public void UserIdAndApplicationCode()
        {
            Licencer licencer = new Licencer(_dir);
            // UserID must be the MD5 of the CPU ID, and that CPU ID must not be the fallback text
            // unknown.
            Assert.Equal(Md5(GetHardwareInfo.GetCpuID()), licencer.UserID);
            Assert.NotEqual(Md5("unknown"), licencer.UserID);
            Assert.Equal(licencer.UserID, licencer.GetUserID());
            Assert.Equal(Md5(licencer.UserID), licencer.ExportLicenseID(licencer.UserID));
        }

        [Fact]
        public void ShowDialogShowsUserIdAndState()
        {
            Licencer licencer = new Licencer(_dir);
            // Single requires that exactly one window opens.
            string shown = Dialogs.Run(licencer.ShowDialog).Single();
            Assert.Contains(licencer.UserID, shown);
            Assert.Contains(nameof(Licencer.LicCodes.NoLicErr), shown);
            //不是许可证的文件也能显示
            File.WriteAllText(Path.Combine(LicDir, "bad.zip"), "not a licence");
            Assert.Contains(licencer.UserID, Dialogs.Run(licencer.ShowDialog).Single());
        }

        [Fact]
        public void ExportUserRegInfoWritesTextFile()
        {
            Licencer licencer = new Licencer(_dir);
            string path = Path.Combine(_dir, "reg.txt");
            // The path is typed into the save dialog. The last window shown must be a notice
            // titled 提示.
            var shown = Dialogs.Run(licencer.ExportUserRegInfo, path);
            string text = File.ReadAllText(path);
            Assert.Contains("SoftName=[" + licencer.SoftName + "]", text);
            Assert.Contains("UserID=[" + licencer.UserID + "]", text);
            Assert.StartsWith("提示", shown.Last());
        }
    }
}
