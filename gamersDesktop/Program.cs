using System;
using System.Windows.Forms;

namespace gamersDesktop
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must be called before any window is created in the application.
            Application.SetCompatibleTextRenderingDefault(false);
            // The form must stay named "Home", because the timer finds it by that name.
            Application.Run(new Home());
        }
    }
}
