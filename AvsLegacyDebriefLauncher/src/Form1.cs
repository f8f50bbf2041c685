using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using AvsLegacyDebriefLauncher.Properties;

namespace AvsLegacyDebriefLauncher
{
    /// <summary>
    /// Shows the upload status while the debrief named on the command line is evaluated, then
    /// closes; a debrief without recordings is handed to the original debrief viewer.
    /// </summary>
    public class Form1 : Form
    {
        private Label statusLabel;

        public Form1()
        {
            statusLabel = new Label();
            statusLabel.Dock = DockStyle.Fill;
            statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Controls.Add(statusLabel);

            Text = "Debrief Launcher";
            ClientSize = new System.Drawing.Size(300, 80);
            StartPosition = FormStartPosition.CenterScreen;
            Shown += new EventHandler(Form1_Shown);
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            // The package path and any tags after it (lang:, sysinfo:) are joined into the one
            // command line that the manager takes apart; a path started unquoted, with spaces,
            // is joined again too.
            string commandLine = string.Join(" ", Environment.GetCommandLineArgs().Skip(1));

            DebriefLauncherManager.ResultEnum result = new DebriefLauncherManager().EvaluateDebriefAndLaunch(commandLine, () =>
            {
                statusLabel.Text = Resources.UploadStarted;
                statusLabel.Refresh();
            });

            if (result == DebriefLauncherManager.ResultEnum.PleaseLaunchDebriefViewer)
            {
                LaunchDebriefViewer(commandLine);
            }

            Close();
        }

        private void LaunchDebriefViewer(string commandLine)
        {
            // OrigPath is the viewer that the configuration tool found before hooking in the launcher.
            RegistryKey debriefKey = Registry.LocalMachine.OpenSubKey("Software\\Zalrevel Medical\\DebriefViewer");
            string origPath = debriefKey == null ? null : debriefKey.GetValue("OrigPath") as string;

            if (string.IsNullOrEmpty(origPath) || !File.Exists(origPath))
            {
                MessageBox.Show(Resources.CannotFindDebriefViewerText, Resources.CannotFindDebriefViewerTitle);
                return;
            }

            Process.Start(origPath, commandLine);
        }
    }
}
