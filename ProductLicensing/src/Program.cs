using System;
using System.Windows.Forms;

namespace ProductLicensing
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Starts with empty values for every form argument, so the form opens with no license
            // details.
            Application.Run(new LicenseInformationForm("","","","",""));
        }
    }

}
