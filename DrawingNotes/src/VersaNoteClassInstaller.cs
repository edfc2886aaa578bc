/*
 * Installer component that, once installation finishes, registers the assembly for COM. It writes
 * a batch file that runs the runtime's regasm tool and launches that file elevated.
 * InitializeComponent, called from the constructor, hooks AfterInstall to the handler, and the
 * handler passes the /codebase option to the batch builder.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace DrawingNotes
{
    [System.ComponentModel.RunInstaller(true)]
    public class VersaNoteClassInstaller : System.Configuration.Install.Installer
    {
        private IContainer components;

        public VersaNoteClassInstaller()
        {
            InitializeComponent();
        }

        private void VersaNoteClassInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            //To configure COM visible assembly
            CreateAndRunBatFile("/codebase");
        }

        /// <summary>
        /// The option chooses both the batch file name and the regasm flag: "/codebase" writes
        /// VersaNote_Registration.bat and any other value writes VersaNote_UnRegistration.bat. The
        /// file sits beside the executing assembly and targets "Versa Note.dll" in that folder,
        /// quoted because the name contains a space.
        /// </summary>
        private void CreateAndRunBatFile(string modeOption)
        {
            /// Create and run a bat file to register/unregister
            try
            {
                var currAsmLocation = Assembly.GetExecutingAssembly().Location;
                var currAsmFolder = Path.GetDirectoryName(currAsmLocation);
                var regasmLocation = RuntimeEnvironment.GetRuntimeDirectory() + "regasm.exe";
                string batName = modeOption == "/codebase" ? "Registration" : "UnRegistration";

                string batFilePathName = currAsmFolder + "\\VersaNote_" + batName + ".bat";

                string contents = regasmLocation + " \"" + currAsmFolder + "\\Versa Note.dll\" " + modeOption;

                using (StreamWriter sw = new StreamWriter(batFilePathName))
                {
                    sw.WriteLine(contents);
                    // After regasm runs, the console stays open for one second, and key presses do
                    // not cut that wait short.
                    sw.WriteLine("timeout /t 1 /nobreak");
                }

                var processInfo = new ProcessStartInfo();

                // The "runas" verb asks Windows to start the batch file elevated. Process.Start
                // returns without waiting, so the install neither blocks on registration nor sees
                // its outcome.
                processInfo.Verb = "runas";
                processInfo.FileName = batFilePathName;
                Process.Start(processInfo);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.VersaNoteClassInstaller_AfterInstall);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
