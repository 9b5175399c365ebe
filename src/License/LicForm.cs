/*
 * A window that shows a Licencer's software name, user ID, licence state, registration time and
 * expiry time, with buttons to export registration info and to load a licence file. ShowLicInfo
 * must supply the Licencer before the window is shown, because both button handlers and the state
 * refresh read _licencer. After a file is loaded, the text is rebuilt from the same Licencer.
 */
using System.Windows.Forms;

namespace Jalbetor.License
{
    /// <summary>
    /// 授权信息窗口
    /// </summary>
    public class LicForm : Form
    {
        /// <summary>
        /// Null until ShowLicInfo sets it.
        /// </summary>
        private Licencer _licencer;
        private readonly TextBox _txtInfo = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill };

        public LicForm()
        {
            Text = "授权信息";
            Width = 480;
            Height = 240;
            StartPosition = FormStartPosition.CenterScreen;
            Button btnExport = new Button { Text = "导出注册信息", AutoSize = true };
            btnExport.Click += (s, e) => _licencer.ExportUserRegInfo();
            Button btnLoad = new Button { Text = "载入许可证", AutoSize = true };
            btnLoad.Click += (s, e) => LoadLic();
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            panel.Controls.AddRange(new Control[] { btnExport, btnLoad });
            // The fill text box is added before the bottom panel, so the panel docks first and the
            // text box takes only the space left above it.
            Controls.Add(_txtInfo);
            Controls.Add(panel);
        }

        /// <summary>
        /// 显示许可证信息
        /// </summary>
        public void ShowLicInfo(Licencer licencer)
        {
            _licencer = licencer;
            ShowState();
            ShowDialog();
        }

        //刷新许可证状态
        private void ShowState()
        {
            Licencer.LicCodes code = _licencer.LicCode;
            LicInfo lic = _licencer.Lic; //非法许可证文件时为 null
            // With no LicInfo, lic?. yields null, so the two time lines show only their labels
            // instead of throwing.
            _txtInfo.Lines = new string[]
            {
                "软件名称：" + _licencer.SoftName,
                "用户ID：" + _licencer.UserID,
                "许可状态：" + code,
                "注册时间：" + lic?.RegTime,
                "到期时间：" + lic?.StopTime
            };
        }

        //选择许可证文件并载入
        private void LoadLic()
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "许可证文件|*.zip" })
            {
                // Cancelling the dialog leaves the licence and the shown state unchanged.
                if (dlg.ShowDialog() != DialogResult.OK) return;
                _licencer.LoadLicFromFile(dlg.FileName);
                ShowState();
            }
        }
    }
}
