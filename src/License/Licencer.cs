/*
 * Checks whether this machine holds a valid license file and manages that file. A Licencer derives
 * a user ID by hashing the CPU's processor ID. It finds the first *.zip file in the UserLic
 * folder, under the startup path or a custom path, and loads it as an XOR-encoded serialized
 * LicInfo through BinarySerializerXOR. CheckLicense re-reads that file on every call, tests the
 * stored registration ID against a hash of the user ID, tests the current clock against the
 * registration, last-run and stop times, and records the outcome in LicCode. LoadLicFromFile
 * installs a new license file, UpdateLicRunTime writes the last-run time back, and
 * ExportUserRegInfo saves the details a user sends when requesting a license.
 */
using Jalbetor.Serializer;
using Jalbetor.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace Jalbetor.License
{
    public class Licencer
    {
        public const string _fileDirection = "UserLic"; //注册码文件所在目录
        /// <summary>
        /// Search pattern for license files in the folder; the files hold XOR-encoded serialized
        /// data and are not read as archives.
        /// </summary>
        private const string _extName = "*.zip"; //注册码文件扩展名
        private string _softName = "";
        private string _userID = "";
        private string _licFileName = "";
        private string _customLicLoadPath = ""; //自定义证书加载路径
        /// <summary>
        /// Stays NoLicErr until CheckLicense or a failed ReadLic assigns another value.
        /// </summary>
        private LicCodes _licCode = LicCodes.NoLicErr; //证书状态        
        /// <summary>
        /// 用于存储自定义数据
        /// </summary>
        public string Tag { get; set; } = "";

        /// <summary>
        /// Null until ReadLic runs. When no license file exists, ReadLic stores a placeholder; when
        /// a file exists but does not come back as a LicInfo, this stays null.
        /// </summary>
        private LicInfo _lic = null;
        /// <summary>
        /// 获取软件名称
        /// </summary>
        public string SoftName
        {
            get { return _softName; }
        }
        /// <summary>
        /// 获取或设置自定义证书加载路径。
        /// </summary>
        public string CustomLicLoadPath
        {
            get { return _customLicLoadPath; }
            set { _customLicLoadPath = value; }
        }
        /// <summary>
        /// 获取软件许可证文件名
        /// </summary>
        public string LicFileName
        {
            get { return _licFileName; }
        }
        /// <summary>
        /// 获取许可证状态
        /// </summary>
        public LicCodes LicCode
        {
            get
            {
                // Reading this property runs a full CheckLicense, which re-reads the license file
                // from disk, so each read does file I/O and refreshes the stored code.
                this.CheckLicense();
                return _licCode;
            }
            set { _licCode = value; }
        }
        /// <summary>
        /// 获取许可证信息
        /// </summary>
        public LicInfo Lic
        {
            get
            {
                // Loads lazily on first access; CheckLicense calls ReadLic itself, so after a
                // check this returns the freshly read object.
                if (_lic == null) ReadLic();
                return _lic;
            }
        }

        /// <summary>
        /// 获取用户标识
        /// </summary>
        public string UserID
        {
            get { return _userID; }
        }

        public enum LicCodes
        {
            NormalLic = 0, //正常状态
            NoLicErr, //没有找到许可证文件错误
            LicIdErr, //许可证用户标识错误
            LessRegTimeErr, //小于许可证注册时间错误
            LessLastRunTimeErr, //小于许可证最后的运行时间
            LicOverdueErr //许可证过期错误
        }

        //构造函数
        public Licencer()
        {
            _softName = Application.ProductName;
            _userID = GetUserID();            
            // CustomLicLoadPath is still empty in this constructor, so the folder is always
            // created under Application.StartupPath.
            var _dir = Path.Combine(CustomLicLoadPath == "" ? Application.StartupPath : CustomLicLoadPath, _fileDirection);
            //检测注册码目录
            if (!Directory.Exists(_dir))
            {
                // ReadLic and LoadLicFromFile call Directory.GetFiles on this folder outside any
                // try, so it must exist before they run.
                Directory.CreateDirectory(_dir);
            }
        }

        public Licencer(string customLicLoadPath)
        {
            // Set before the folder path is built: an empty string falls back to the startup path,
            // and any other value places UserLic under it.
            CustomLicLoadPath = customLicLoadPath;
            _softName = Application.ProductName;
            _userID = GetUserID();
            var _dir = Path.Combine(CustomLicLoadPath == "" ? Application.StartupPath : CustomLicLoadPath, _fileDirection);
            //检测注册码目录
            if (!Directory.Exists(_dir))
            {
                Directory.CreateDirectory(_dir);
            }
        }
        //获取软件名称
        public string GetSoftName()
        {
            return Application.ProductName;
        }
        /// <summary>
        /// 显示授权信息窗口
        /// </summary>
        public void ShowDialog()
        {
            // The form is disposed when ShowLicInfo returns.
            using (LicForm dlg = new LicForm())
            {
                dlg.ShowLicInfo(this);
            }
        }
        //获得用户ID
        public string GetUserID()
        {
            // The user ID is the MD5 hex of GetHardwareInfo.GetCpuID, so it changes if that lookup
            // returns a different processor ID or falls back to "unknown".
            return Get32MD5(GetHardwareInfo.GetCpuID());
        }
        //对字符串进行MD5加密
        private string Get32MD5(string context)
        {
            string md5Context = context;
            string md5_str = "";
            MD5 md5Hash = System.Security.Cryptography.MD5.Create();
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(md5Context));
            for (int i = 0; i < data.Length; i++)
            {
                // Each byte is written with "X" and no padding, so a byte of 0x0A gives "A" and
                // the result can be shorter than 32 characters. License IDs are compared against
                // this exact form, so changing the format changes every ID.
                md5_str += data[i].ToString("X");
            }
            return md5_str;
        }
        //获取申请码
        public string ExportLicenseID(string userID)
        {
            // Returns the MD5 of the user ID, that is MD5 applied twice to the CPU ID; this is the
            // value CheckLicense and LoadLicFromFile expect in a license's RegID.
            return Get32MD5(GetUserID());
        }
        //获取证书ID
        private string GetLicenseID()
        {
            // Same double hash as ExportLicenseID, used to validate an imported license.
            return Get32MD5(GetUserID());
        }

        //读取本地证书信息
        public void ReadLic()
        {
            // Kept outside the try: a missing folder throws to the caller instead of producing the
            // placeholder.
            var files = Directory.GetFiles(Path.Combine(CustomLicLoadPath == "" ? Application.StartupPath : CustomLicLoadPath, _fileDirection), _extName);
            try
            {
                // Only the first match is used. An empty folder throws IndexOutOfRangeException
                // here, which lands in the catch. LoadBinaryFileXOR returns null rather than
                // throwing on unreadable data, so a corrupt file leaves _lic null instead.
                _licFileName = files[0];
                _lic = BinarySerializerXOR.LoadBinaryFileXOR(_licFileName) as LicInfo;
            }
            catch
            {
                // Placeholder with a minimum date and "Err", which CheckLicense reads through
                // Lic.Tag as the unreadable case.
                _lic = new LicInfo(UserID, SoftName, DateTime.MinValue, "Err", "");
                LicCode = LicCodes.NoLicErr;
            }
        }
        /// <summary>
        /// 检测证书信息是否正确
        /// </summary>
        public bool CheckLicense()
        {
            //读取证书
            ReadLic();
            //证书是否可读
            if (Lic == null || Lic.Tag == "Err")
            {
                // Lic calls ReadLic again when _lic is null, so an unreadable file is read twice
                // before the check fails here.
                LicCode = LicCodes.NoLicErr;
                return false;
            }
            //证书用户码ID
            if (Lic.RegID != Get32MD5(UserID))
            {
                // RegID must equal the double hash of the CPU ID, the same value GetLicenseID
                // returns.
                LicCode = LicCodes.LicIdErr;
                return false;
            }
            //获得证书时间
            var NowTime = DateTime.Now;
            //判断当前用户时间是否小于许可时间
            if (NowTime < Lic.RegTime)
            {
                // A clock earlier than the registration time fails here, before the last-run test.
                LicCode = LicCodes.LessRegTimeErr;
                return false;
            }
            //判断当前时间是否小于最后运行标记时间 
            if (NowTime < Lic.LastRunTime)
            {
                // Catches a clock set back since the last recorded run; this only works if
                // UpdateLicRunTime has persisted LastRunTime.
                LicCode = LicCodes.LessLastRunTimeErr;
                return false;
            }
            //符合正常运行判定然后标记上运行时间
            _lic.LastRunTime = NowTime;
            // LastRunTime is updated only in memory and before the expiry test, so an expired
            // license also gets it refreshed. The next CheckLicense re-reads the file and drops
            // the new value unless UpdateLicRunTime saved it first. The test is strict, so a
            // StopTime equal to now still passes.
            if (NowTime > Lic.StopTime)
            {
                LicCode = LicCodes.LicOverdueErr;
                return false;
            }
            LicCode = LicCodes.NormalLic;
            return true;
        }

        //保存运行时间到许可文件中
        public void UpdateLicRunTime()
        {
            // Does nothing until ReadLic has found a file, since it writes back to that same path.
            // It stamps the current time rather than the one CheckLicense recorded.
            if (_lic == null || _licFileName == "") return;
            _lic.LastRunTime = DateTime.Now;
            BinarySerializerXOR.SaveToBinaryFileXOR(_licFileName, _lic);
        }

        public void ExportUserRegInfo()
        {
            List<string> list = new List<string>();
            list.Add("SoftName=[" + SoftName + "]"); //软件名
            list.Add("UserID=[" + UserID + "]"); //用户唯一ID
            // The time is written in the current culture's default format.
            list.Add("RegTime=[" + System.DateTime.Now.ToString() + "]"); //申请时间
            list.Add("RegDevice=[" + GetHardwareInfo.GetSystemName() + "]"); //申请设备
            list.Add("SoftVersion=[" + Application.ProductVersion + "]"); //当前软件版本
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "regInfoFile|*.txt";
            dlg.FileName = this.SoftName;
            using (dlg)
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        // Lines are joined with a bare \n and written as UTF-8; any write error is
                        // shown in a message box rather than thrown.
                        File.WriteAllText(dlg.FileName, string.Join("\n", list.ToArray()), Encoding.UTF8);
                        MessageBox.Show("已经成功导出注册信息!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 载入证书文件
        /// </summary>
        public bool LoadLicFromFile(string filePath)
        {
            try
            {
                LicInfo info = BinarySerializerXOR.LoadBinaryFileXOR(filePath) as LicInfo;
                // Null covers a missing file, data that fails to deserialize, and a file holding
                // another type.
                if (info == null)
                {
                    MessageBox.Show("非法文件", "警告", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Only licenses issued for this machine's double-hashed CPU ID are accepted.
                if (info.RegID != GetLicenseID())
                {
                    MessageBox.Show("非当前设备许可证书", "警告", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                //清除原有Zip文件
                string[] files = Directory.GetFiles(Path.Combine(CustomLicLoadPath == "" ? Application.StartupPath : CustomLicLoadPath, _fileDirection), _extName);
                // Every existing *.zip in the folder is deleted, so ReadLic's first-match rule
                // finds the new one. Info is already in memory, so this still works even when
                // filePath is one of those files.
                foreach (string file in files)
                {
                    File.Delete(file);
                }
                string fileName = Path.GetFileName(filePath);
                // The copy keeps the source file name, so ReadLic will only find it if that name
                // ends in .zip.
                string filePathFinal = Path.Combine(CustomLicLoadPath == "" ? Application.StartupPath : CustomLicLoadPath, _fileDirection,fileName);
                BinarySerializerXOR.SaveToBinaryFileXOR(filePathFinal, info);

                // _lic is set from the copy just written. _licFileName is not changed here, so
                // UpdateLicRunTime keeps the path from the last ReadLic.
                _lic = BinarySerializerXOR.LoadBinaryFileXOR(filePathFinal) as LicInfo;
                return true;
            }
            catch
            {
                // Any exception in reading, deleting or writing ends here, and earlier deletions
                // are not undone.
                MessageBox.Show("载入证书失败，非法文件", "警告", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
    }
}
