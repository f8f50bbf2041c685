/*
 * Tests the configuration tool: InstallationManager's product status, and installing and removing
 * legacy support. Installing swaps a product's DLLs in its ri folder for those in toReplace, keeps
 * the originals in a backup folder, and hooks the debrief launcher into the registry and the .sss
 * association. They also cover putting files back after a failed install, the tool's /install and
 * /uninstall command line, and saving settings in MainForm. The constructor and Dispose clear the
 * same registry keys and folders, so every test begins from no product installed and no legacy
 * support.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AvsLegacyConfiguration;
using Microsoft.Win32;
using Simview_Configurator;
using Xunit;

namespace AvsLegacySupport.Tests
{
    /// <summary>
    /// InstallationManager works beside the running executable, which in-process is the test
    /// host: its toReplace folder is laid there from the build for each test, and the registry
    /// values and folders made for the test are removed afterwards.
    /// </summary>
    public sealed class ConfigurationTests : IDisposable
    {
        private const string Products = "Software\\Zalrevel Medical\\";
        private const string Junior = Products + "SimJunior Instructor Application";
        private const string Man3G = Products + "SimMan 3G";
        /// <summary>
        /// For tests run in-process this is the test host's folder, where InstallationManager looks
        /// for toReplace and writes its backup folders.
        /// </summary>
        private static readonly string ToolFolder = Path.GetDirectoryName(Application.ExecutablePath);
        /// <summary>
        /// The build output, two levels above the test base folder in bin, holds the original
        /// toReplace files and AvsLegacyConfiguration.exe.
        /// </summary>
        private static readonly string BuiltFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        public ConfigurationTests()
        {
            // Dispose runs first to clear anything left over from a run that ended before its own
            // Dispose. Otherwise the File.Copy below, which does not overwrite, would throw on
            // files that are still there.
            Dispose();
            Directory.CreateDirectory(Path.Combine(ToolFolder, "toReplace"));
            foreach (string file in Directory.GetFiles(Path.Combine(BuiltFolder, "toReplace")))
            {
                File.Copy(file, Path.Combine(ToolFolder, "toReplace", Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            // Both "DebriefViewer" and "Debrief Viewer" are cleared, since the tests write to
            // both. DeleteSubKeyTree with false does not throw when a key is missing.
            foreach (string key in new[] { Junior, Man3G, Products + "DebriefViewer", Products + "Debrief Viewer" })
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
            Registry.ClassesRoot.DeleteSubKeyTree(".sss", false);
            Registry.ClassesRoot.DeleteSubKeyTree("AvsLegacyLauncherFile", false);
            // Only backup* folders and toReplace are removed, which leaves the test host's own
            // files in that folder alone.
            foreach (string folder in Directory.GetDirectories(ToolFolder).Where(f => Path.GetFileName(f).StartsWith("backup") || Path.GetFileName(f) == "toReplace"))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>Registers SimJunior at a new folder whose ri folder holds the product's own DLLs.</summary>
        private static string InstallSimJunior()
        {
            // Each call makes a new folder, so the product's original DLL contents ("original
            // client", "original player") are known to the asserts.
            string folder = TestFolder.Create();
            Directory.CreateDirectory(Path.Combine(folder, "ri"));
            File.WriteAllText(Path.Combine(folder, "ri", "hikclient.dll"), "original client");
            File.WriteAllText(Path.Combine(folder, "ri", "hikplaym4.dll"), "original player");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Junior))
            {
                key.SetValue("Path", folder);
                // Written to disk now, for the configuration tool started as a program of its own.
                key.Flush();
            }
            return Path.Combine(folder, "ri");
        }

        private static InstallationStatus Status(string product)
        {
            // Single throws if a product is listed twice or not at all, so a test also fails when
            // the list itself is wrong.
            return InstallationManager.Get().GetInstallationStatus().Single(d => d.Product == product).GetStatus();
        }

        private static object DebriefValue(string name)
        {
            // Registry.GetValue gives null both for a missing key and for a missing name, and the
            // asserts below rely on that null.
            return Registry.GetValue("HKEY_LOCAL_MACHINE\\" + Products + "DebriefViewer", name, null);
        }

        [Fact]
        public void StatusTellsTheProductsApart()
        {
            string ri = InstallSimJunior();
            Registry.SetValue("HKEY_LOCAL_MACHINE\\" + Man3G, "InstallDir", TestFolder.Create());

            // SimMom has no registry entry at all, while SimMan3G has an InstallDir but no ri
            // files. That makes three different statuses here.
            Assert.Equal(InstallationStatus.NotInstalled, Status("SimMom"));
            Assert.Equal(InstallationStatus.MayUseLocalService, Status("SimMan3G"));
            Assert.Equal(InstallationStatus.NoLegacySupport, Status("SimJunior"));
            Assert.True(InstallationManager.Get().GetInstallationStatus().Single(d => d.Product == "SimJunior").EnableInstallLegacySupport);

            // An empty result is what the tests take as success; a failing install is expected to
            // return a non-empty one.
            Assert.Empty(InstallationManager.Get().InstallLegacySupport());
            Assert.Equal(InstallationStatus.LegacySupport, Status("SimJunior"));
            Assert.Equal("Legacy support installed", InstallationManager.Get().GetInstallationStatus().Single(d => d.Product == "SimJunior").Status);

            // A product updated by its own installer since then has no legacy support any more.
            File.WriteAllText(Path.Combine(ri, "hikplaym4.dll"), "updated player");
            // Status is worked out again from the files on disk at each call, so a changed DLL
            // alone changes the answer.
            Assert.Equal(InstallationStatus.NoLegacySupport, Status("SimJunior"));
        }

        [Fact]
        public void InstallSwapsTheFilesAndRemovePutsThemBack()
        {
            string ri = InstallSimJunior();
            string backup = Path.Combine(ToolFolder, "backupSimJunior");

            Assert.Empty(InstallationManager.Get().InstallLegacySupport());

            // The installed client DLL must match the one from the build's toReplace folder, and
            // the original player must sit in backupSimJunior.
            Assert.Equal(File.ReadAllText(Path.Combine(BuiltFolder, "toReplace", "hikclient.dll")), File.ReadAllText(Path.Combine(ri, "hikclient.dll")));
            Assert.Equal("original player", File.ReadAllText(Path.Combine(backup, "hikplaym4.dll")));
            // Every dependency listed by the manager is expected in the product's ri folder after
            // install.
            foreach (string dependency in InstallationManager.Get().DependencyFiles)
            {
                Assert.True(File.Exists(Path.Combine(ri, dependency)), dependency);
            }

            Assert.Empty(InstallationManager.Get().RemoveLegacySupport());

            Assert.Equal("original client", File.ReadAllText(Path.Combine(ri, "hikclient.dll")));
            Assert.Equal("original player", File.ReadAllText(Path.Combine(ri, "hikplaym4.dll")));
            // Remove empties the backup folder but leaves the folder itself, so GetFiles finds
            // nothing.
            Assert.Empty(Directory.GetFiles(backup));
            Assert.Equal(InstallationStatus.NoLegacySupport, Status("SimJunior"));
        }

        [Fact]
        public void InstallHooksTheLauncherInAndRemoveClearsTheKeysWhenThereWasNoViewer()
        {
            // The .sss association's earlier default value should end up saved as OrigSSSPath.
            Registry.SetValue("HKEY_CLASSES_ROOT\\.sss", "", "OldViewerFile");
            // The launcher path is built with a backslash, even on a Unix host, because that is
            // the exact string the tool is expected to write.
            string launcher = ToolFolder + "\\SimView Extension Debrief Launcher.exe";

            Assert.Empty(InstallationManager.Get().InstallLegacySupport());
            // A second install keeps what the first one saved of the viewer and the association.
            Assert.Empty(InstallationManager.Get().InstallLegacySupport());

            Assert.Equal(launcher, DebriefValue("Path"));
            Assert.Equal(ToolFolder, DebriefValue("InstallPath"));
            // No earlier viewer was registered, so there is no OrigPath for the launcher to hand
            // on to.
            Assert.Null(DebriefValue("OrigPath"));
            Assert.Equal("OldViewerFile", DebriefValue("OrigSSSPath"));
            Assert.Equal("AvsLegacyLauncherFile", Registry.GetValue("HKEY_CLASSES_ROOT\\.sss", "", null));
            // Opening a .sss file runs the launcher with the file path quoted as its one argument.
            Assert.Equal("\"" + launcher + "\" \"%1\"", Registry.GetValue("HKEY_CLASSES_ROOT\\AvsLegacyLauncherFile\\Shell\\Open\\Command", "", null));

            Assert.Empty(InstallationManager.Get().RemoveLegacySupport());

            // With no OrigPath saved, Remove deletes the launcher's values instead of restoring a
            // viewer, and makes no "Latest Version" key.
            Assert.Null(DebriefValue("Path"));
            Assert.Null(DebriefValue("InstallPath"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Products + "DebriefViewer\\Latest Version"));
            Assert.Equal("OldViewerFile", Registry.GetValue("HKEY_CLASSES_ROOT\\.sss", "", null));
        }

        [Fact]
        public void InstallKeepsAnEarlierViewerForTheLauncherAndRemoveRestoresIt()
        {
            // The earlier viewer is registered under "Debrief Viewer", with a space, while the
            // tool writes under "DebriefViewer".
            Registry.SetValue("HKEY_LOCAL_MACHINE\\" + Products + "Debrief Viewer", "Path", "/opt/viewer/DebriefViewer.exe");

            Assert.Empty(InstallationManager.Get().InstallLegacySupport());

            Assert.Equal("/opt/viewer/DebriefViewer.exe", DebriefValue("OrigPath"));
            Assert.Equal(ToolFolder + "\\SimView Extension Debrief Launcher.exe", DebriefValue("Path"));

            Assert.Empty(InstallationManager.Get().RemoveLegacySupport());

            Assert.Equal("/opt/viewer/DebriefViewer.exe", DebriefValue("Path"));
            // InstallPath is restored as the viewer executable's folder, "/opt/viewer".
            Assert.Equal("/opt/viewer", DebriefValue("InstallPath"));
            Assert.Equal("/opt/viewer/DebriefViewer.exe", Registry.GetValue("HKEY_LOCAL_MACHINE\\" + Products + "DebriefViewer\\Latest Version", "PathToExe", null));
            Assert.Equal("", Registry.GetValue("HKEY_CLASSES_ROOT\\.sss", "", null));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnInstallThatFailsPartwayPutsTheOriginalsBack(bool dependencyMissing)
        {
            string ri = InstallSimJunior();
            // One case removes a dependency from toReplace before install. The other blocks the
            // second file's backup with a dangling symbolic link.
            if (dependencyMissing)
            {
                File.Delete(Path.Combine(ToolFolder, "toReplace", "avs2_lib.dll"));
            }
            else
            {
                // The second file's backup cannot be written, after the first file was replaced.
                Directory.CreateDirectory(Path.Combine(ToolFolder, "backupSimJunior"));
                // WaitForExit makes sure the link exists before the install starts.
                Process.Start("ln", "-s /nonexistent/folder/hikplaym4.dll \"" + Path.Combine(ToolFolder, "backupSimJunior", "hikplaym4.dll") + "\"").WaitForExit();
            }

            // Either failure has to be reported and leave both original DLLs in place.
            Assert.NotEmpty(InstallationManager.Get().InstallLegacySupport());

            Assert.Equal("original client", File.ReadAllText(Path.Combine(ri, "hikclient.dll")));
            Assert.Equal("original player", File.ReadAllText(Path.Combine(ri, "hikplaym4.dll")));
        }

        [Fact]
        public void TheCommandLineInstallsAndUninstallsWithoutAWindow()
        {
            string ri = InstallSimJunior();
            Func<string, int> run = argument =>
            {
                // The built tool runs as its own mono process, started directly rather than
                // through the shell, so its exit code can be read.
                Process tool = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(BuiltFolder, "AvsLegacyConfiguration.exe") + "\" " + argument) { UseShellExecute = false });
                tool.WaitForExit();
                return tool.ExitCode;
            };

            Assert.Equal(0, run("/install"));
            Assert.Equal(File.ReadAllText(Path.Combine(BuiltFolder, "toReplace", "hikplaym4.dll")), File.ReadAllText(Path.Combine(ri, "hikplaym4.dll")));
            Assert.Equal(0, run("/uninstall"));
            Assert.Equal("original player", File.ReadAllText(Path.Combine(ri, "hikplaym4.dll")));
            // Called from the test host, the method is expected to return false.
            Assert.False(MainForm.CommandLineInstallOrUninstall());

            // The separate tool runs from BuiltFolder, so its backup folders are made there, where
            // Dispose does not look, and they are removed here.
            foreach (string folder in Directory.GetDirectories(BuiltFolder, "backup*"))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SaveWritesTheSettingsOnlyWhenTheServerAnswers()
        {
            using (new LegacySettingsFile(null))
            using (StubService service = new StubService())
            using (MainForm form = new MainForm())
            {
                form.Show();
                // The product grid is expected to show 7 rows.
                Assert.Equal(7, form.Controls.OfType<DataGridView>().Single().Rows.Count);
                // Controls are found by type: the single text box for the target, the Save button,
                // and the last label for the result.
                TextBox target = form.Controls.OfType<TextBox>().Single();
                Button save = form.Controls.OfType<Button>().Single(b => b.Text == "Save");
                Label result = form.Controls.OfType<Label>().Last();

                // Save connects without blocking, so the loop pumps Windows messages every 20 ms
                // for up to 200 rounds, about 4 s, while the result still reads "Connecting...".
                Func<string, string> saveTo = address =>
                {
                    target.Text = address;
                    save.PerformClick();
                    for (int i = 0; i < 200 && result.Text == "Connecting..."; i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(20);
                    }
                    return result.Text;
                };

                string closedPort;
                // Disposing this second service leaves an address with no server on it.
                using (StubService stopped = new StubService())
                {
                    closedPort = stopped.Address;
                }
                Assert.Contains("did not answer", saveTo(closedPort));
                // An address that does not answer must not create the settings file.
                Assert.False(File.Exists(AVSLegacyLibrary.AVSLegacyLibrary.LEGACYSUPPORT_SETTINGS_FILE));

                Assert.Contains("settings saved", saveTo(service.Address));
                // After a good save, the library reads the new address back as its target.
                Assert.Equal(service.Address, AVSLegacyLibrary.AVSLegacyLibrary.GetTargetAddress());
            }
        }
    }
}
