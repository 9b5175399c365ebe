/*
 * Start-up checks for a Windows program: whether another instance is running, whether the process
 * is elevated, relaunching it elevated, and whether a file can be opened for read and write. The
 * instance check holds a named mutex in a static field for the life of the process.
 */
using System;

using System.Threading;// 用于检测程序是否运行的命名空间
using System.Runtime.InteropServices;// 检测是否可写，检测是否被占用命名空间
using System.Security.Principal;//用于检测在管理员模式下运行
using System.Diagnostics;//用于获得当前进程对象
using System.Windows.Forms;
using System.Security.Cryptography;

namespace Jalbetor.Windows
{
    public class AppCheck
    {
        private static Mutex run; //保持引用，防止被回收后互斥量被释放
        /// <summary>
        /// 检测程序是否已经启动
        /// </summary>
        /// <returns></returns>
        public static bool CheckAppIsActive()
        {
            bool isRun = false;
            // The mutex is named after the process name, so any process with the same executable
            // name counts; isRun is true only when this call created it. A second call in the same
            // process sees the existing mutex and reports the app as active.
            run = new Mutex(true, Process.GetCurrentProcess().ProcessName, out isRun);

            return !isRun;
        }

        /// <summary>
        /// 检测程序是否以管理员模式运行
        /// </summary>
        /// <returns></returns>
        public static bool CheckRunAsAdmin()
        {
           
                // 获得当前登录的Windows用户标示 
                System.Security.Principal.WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();

                // 创建Windows用户主题 
                System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(identity);

                // Under UAC, an administrator running without elevation gets false here.
                bool hasAdministrativeRight = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
                return hasAdministrativeRight;
            

        }

        /// <summary>
        /// 加载Admin模式启动程序
        /// </summary>
        public static void RunAppWithAdmin()
        {
            try
            {
                if (!CheckRunAsAdmin())
                {
                    ProcessStartInfo processInfo = new ProcessStartInfo();

                    processInfo.WorkingDirectory = Environment.CurrentDirectory;
                    // No arguments are copied, so the elevated instance starts without this
                    // process's command line.
                    processInfo.FileName = Application.ExecutablePath;

                    processInfo.UseShellExecute = true;
                    // runas with UseShellExecute asks for elevation. If the user declines, Start
                    // throws, the catch rethrows it, and this process keeps running.
                    processInfo.Verb = "runas";
                    Process newproc = new Process();
                    newproc.StartInfo = processInfo;
                    newproc.Start();
                    // The current process ends only after the elevated one has started.
                    Process.GetCurrentProcess().Kill();
                }
            }
            catch
            {
                throw;
            }
        }

        const int OF_READWRITE = 2;
        const int OF_SHARE_DENY_NONE = 0x40;
        static readonly IntPtr HFILE_ERROR = new IntPtr(-1);
        /// <summary>
        /// 判断文件是否被占用，调用  _lopen方法，该方法将文件的只写属性禁用，如果文件已经打开，那该方法调用会失败
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        private static extern IntPtr _lopen(string lpPathName, int iReadWrite);
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);
        public static bool FileIsOccupied(string filePath)
        {
            bool result = false;
            // HFILE_ERROR comes back for any failed open, so a missing file or denied access also
            // reports the file as occupied.
            IntPtr vHandle = _lopen(filePath, OF_READWRITE | OF_SHARE_DENY_NONE);
            if (vHandle == HFILE_ERROR)
            {
                result = true;
            }
            //必须要手动关闭句柄
            CloseHandle(vHandle);
            return result;
        }
    }
}
