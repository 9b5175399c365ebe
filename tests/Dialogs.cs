/*
 * A test helper that deals with modal windows. While an action runs, a Windows Forms timer polls
 * for visible modal forms and records each one's title and nested control text. It then either
 * types a file name into the form's editable combo box and clicks its accept button, or closes the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

//窗口测试不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jalbetor.Tests
{
    internal static class Dialogs
    {
        /// <summary>
        /// 运行 action，并处理其间弹出的模态窗口：文件对话框填入 fileName 后确认，其他窗口关闭。
        /// 返回每个窗口的标题与其控件文字。
        /// </summary>
        internal static List<string> Run(Action action, string fileName = null)
        {
            List<string> shown = new List<string>();
            // A Forms timer ticks on this thread's message loop, so it still fires while a modal
            // dialog inside action is pumping messages. Interval is in milliseconds.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The forms are copied to a list first, because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToList())
                    {
                        shown.Add(form.Text + "\n" + Texts(form));
                        ComboBox nameBox = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                        if (nameBox != null && fileName != null)
                        {
                            nameBox.Text = fileName;
                            ((Button)form.AcceptButton).PerformClick();
                        }
                        else form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        private static string Texts(Control control)
        {
            // Recursion appends each child's text followed by the texts of its own children, depth
            // first.
            return string.Join("\n", control.Controls.Cast<Control>().Select(c => c.Text + "\n" + Texts(c)));
        }
    }
}
