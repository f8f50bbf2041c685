/*
 * Entry point with two modes chosen by the command line. With --test it repeatedly lets the user
 * pick a file, loads merged debrief sections from it through DebriefLauncherManager and shows
 * their AVS2 session ids. Otherwise it reads the legacy settings, copies the logging flag onto the
 * AVS2 client and runs the main form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AVSLegacyLibrary;

namespace AvsLegacyDebriefLauncher
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Contains matches the text anywhere in the full command line, which also includes the
            // executable path.
            if (Environment.CommandLine.Contains("--test"))
            {
                bool repeat = true;
                // The loop ends only when the file dialog returns anything other than OK.
                while (repeat)
                {
                    OpenFileDialog dialog = new OpenFileDialog();
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        DebriefLauncherManager manager = new DebriefLauncherManager();
                        List<DebriefSection> mergedSectionData = manager.LoadMergedSectionData(dialog.FileName);
                        if (mergedSectionData.Count() == 0)
                            MessageBox.Show("Loading of sections failed");
                        else
                        {
                            string sessionIdData = "";
                            foreach (var md in mergedSectionData)
                            { sessionIdData += md.Avs2SessionGuid + Environment.NewLine; }

                            MessageBox.Show(sessionIdData);
                        }
                    }
                    else
                        repeat = false;
                }
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var settings = AVSLegacyLibrary.AVSLegacyLibrary.GetLegacySettings();
                AVS2.Client.loggingEnabled = settings.Logging;

                Application.Run(new Form1());
            }
        }
    }
}
