/*
 * Console entry point that builds a Licencer, prints its software name, user ID and licence state,
 * and opens the licence window unless the state is NormalLic.
 */
using System;
using Jalbetor.License;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms common dialogs need the main thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Licencer licencer = new Licencer();
            Console.WriteLine("SoftName: " + licencer.SoftName);
            Console.WriteLine("UserID: " + licencer.UserID);
            Licencer.LicCodes code = licencer.LicCode;
            Console.WriteLine("LicCode: " + code);
            //未授权时显示授权信息窗口
            if (code != Licencer.LicCodes.NormalLic)
            {
                licencer.ShowDialog();
            }
        }
    }
}
