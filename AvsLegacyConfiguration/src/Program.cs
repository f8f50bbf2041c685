/*
 * Starts the program: when the command line asks for an install or removal, that work is done and
 * the process ends; otherwise the configuration window runs. InstallationData is one grid row,
 * keeping an install status and its display text in step.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using AvsLegacyLibrary;
using System.ServiceProcess;
using AvsLegacyConfiguration.Properties;
using Simview_Configurator;

namespace AvsLegacyConfiguration
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            if (MainForm.CommandLineInstallOrUninstall())
            {
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }

    public class InstallationData
    {
        public string Product { get; set; }

        protected InstallationStatus statusValue;

        public string Status { get; set; }

        /// <summary>
        /// Both flags are false for any other status, so such a product enables neither button.
        /// </summary>
        public bool EnableInstallLegacySupport
        {
            get { return statusValue == InstallationStatus.NoLegacySupport; }
        }

        public bool EnableRemoveLegacySupport
        {
            get { return statusValue == InstallationStatus.LegacySupport; }
        }

        public InstallationStatus GetStatus()
        {
            return this.statusValue;
        }

        public void SetStatus(InstallationStatus aStatus)
        {
            this.statusValue = aStatus;
            // The resource key is built from the enum name, e.g. LegacySupport gives
            // STATUS_LegacySupport; a key with no resource leaves Status null.
            Status = Resources.ResourceManager.GetString("STATUS_" + aStatus.ToString());
        }
    }
}
