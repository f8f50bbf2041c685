/*
 * Drives the debrief launcher end to end against a local web service and checks what it leaves
 * behind. Helpers build fake recording files, event logs with timed marks and zipped .sss
 * packages; tests then read the service's session pages and stored files, and the files written
 * back into the package. The first test launches the same package twice, and the second launch
 * depends on what the first one wrote back. Another test runs the built launcher under mono and
 * points a registry value at a shell script that records its arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using AvsLegacyDebriefLauncher;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Xunit;

namespace AvsLegacySupport.Tests
{
    public class LauncherTests
    {
        private static string Record(string address, string guid)
        {
            // Every record is followed by three spaces, so each record in a built file ends the
            // same way.
            return "<Recording><SessionAddress>" + address + "</SessionAddress><SessionGuid>" + guid + "</SessionGuid></Recording>   ";
        }

        private static string RecordingFile(string address, params string[] guids)
        {
            // Builds video-like content with one record per guid, separated by filler characters,
            // all naming the same session address; guids may repeat.
            return "\u0001\u0002video" + string.Concat(guids.Select(g => Record(address, g) + "\u0003frames")) + "\u0004";
        }

        private static string EventLog(string marks)
        {
            // The product element carries lang="us", which a language tag on the command line is
            // expected to replace.
            return "<?xml version=\"1.0\"?>\n<simtest>\n<product id=\"sm3g\" lang=\"us\"/>\n<ScenarioStart>Airway Training</ScenarioStart>\n" + marks + "</simtest>\n";
        }

        private static string Mark(string time, string tag)
        {
            // Expects "hh:mm:ss"; with fewer than three parts, the indexing below throws
            // IndexOutOfRangeException.
            string[] parts = time.Split(':');
            return string.Format("<event hours=\"{0}\" minutes=\"{1}\" seconds=\"{2}\"><{3}></{3}></event>\n", parts[0], parts[1], parts[2], tag);
        }

        /// <summary>Writes a .sss package, in a folder whose name has a space, holding the given files.</summary>
        private static string Package(Dictionary<string, string> files)
        {
            // The space in the folder name puts a space in the package path, which the launcher
            // must keep apart from tags added later on the same command line.
            string folder = Path.Combine(TestFolder.Create(), "my debriefs");
            Directory.CreateDirectory(folder);
            string package = Path.Combine(folder, "session.sss");
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(package)))
            {
                foreach (KeyValuePair<string, string> file in files)
                {
                    zip.PutNextEntry(new ZipEntry(file.Key));
                    byte[] data = Encoding.UTF8.GetBytes(file.Value);
                    zip.Write(data, 0, data.Length);
                }
            }
            return package;
        }

        /// <summary>
        /// Returns null when the package has no entry of that name, so a missing write-back shows
        /// up as a failed Contains rather than an exception here.
        /// </summary>
        private static string ZipText(string package, string name)
        {
            using (ZipFile zip = new ZipFile(package))
            {
                ZipEntry entry = zip.GetEntry(name);
                if (entry == null)
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(zip.GetInputStream(entry)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static DebriefLauncherManager.ResultEnum Launch(string commandLine, List<string> callbacks)
        {
            // The callback adds one entry per upload, so the tests can count how often an upload
            // was started.
            return new DebriefLauncherManager().EvaluateDebriefAndLaunch(commandLine, () => callbacks.Add("upload started"));
        }

        [Fact]
        public void AnUnsectionedPackageIsUploadedOnceAndSavedBack()
        {
            using (StubService service = new StubService())
            {
                // The recording lists first, second, first; the repeated guid is dropped, so only
                // two sessions reach the service.
                string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
                string package = Package(new Dictionary<string, string>
                {
                    { "temp1.mp4", RecordingFile(service.Address, first, second, first) },
                    { "Scenario.xml", EventLog(Mark("00:00:05", "AVSRecording") + Mark("00:02:30", "ScenarioPause")) },
                    { "notes.doc", "not unpacked" }
                });
                List<string> callbacks = new List<string>();

                Assert.Equal(DebriefLauncherManager.ResultEnum.SimViewLaunched, Launch(package, callbacks));

                // Exactly one upload was started for the whole package.
                Assert.Equal(new[] { "upload started" }, callbacks);
                string session = Path.GetFileName(service.SessionFolders().Single());
                string details = service.Details(session);
                // With marks at 5 s and at 2:30, the second recording is expected at 2×60+30 = 150
                // seconds, the time of the ScenarioPause mark.
                Assert.Contains(first + " at 0 seconds", details);
                Assert.Contains(second + " at 150 seconds", details);
                Assert.Contains("Closed: yes", details);
                string stored = Path.Combine(service.FileFolder, session);
                Assert.Contains("<ScenarioStart>Airway Training</ScenarioStart>", File.ReadAllText(Path.Combine(stored, "LegacyEventLog.xml")));
                Assert.Contains("<SimulationName>Airway Training</SimulationName>", File.ReadAllText(Path.Combine(stored, "SimulationActivity.xml")));

                // The launcher writes legacyUploadInfo.txt back into the package, holding the
                // final session id and the recording guids; the second launch below relies on it.
                string uploadInfo = ZipText(package, "legacyUploadInfo.txt");
                Assert.Contains("<FinalSessionId>" + session + "</FinalSessionId>", uploadInfo);
                Assert.Contains("<string>" + second + "</string>", uploadInfo);
                // The activity file is stored in the package under a lower-case name, unlike the
                // copy on the service.
                Assert.Contains("Airway Training", ZipText(package, "simulationactivity.xml"));

                // The second launch finds the saved upload and opens the same session again; a
                // system-info tag at the end of the command line is taken off the package path.
                Assert.Equal(DebriefLauncherManager.ResultEnum.SimViewLaunched, Launch(package + " sysinfo:SJ-1.2", callbacks));
                // No second session folder was made and the upload callback did not run again.
                Assert.Single(service.SessionFolders());
                Assert.Single(callbacks);
            }
        }

        [Fact]
        public void ASectionedPackageIsUploadedAtEachSectionsTimesInTheLanguageGiven()
        {
            using (StubService service = new StubService())
            {
                string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
                string package = Package(new Dictionary<string, string>
                {
                    { "videosections.txt", "Section:1=0;DS1_temp1.mp4\r\nSection:2=60;DS2_temp1.mp4\r\n" },
                    { "DS1_temp1.mp4", RecordingFile(service.Address, first) },
                    { "DS2_temp1.mp4", RecordingFile(service.Address, second) },
                    { "Scenario.xml", EventLog(Mark("00:00:10", "AVSRecording") + Mark("00:01:30", "AVSRecording")) }
                });

                // The " lang:ja" tag changes the language written into the stored event log.
                Assert.Equal(DebriefLauncherManager.ResultEnum.SimViewLaunched, Launch(package + " lang:ja", new List<string>()));

                string session = Path.GetFileName(service.SessionFolders().Single());
                string details = service.Details(session);
                Assert.Contains(first + " at 8 seconds", details);
                Assert.Contains(second + " at 88 seconds", details);
                string eventLog = File.ReadAllText(Path.Combine(service.FileFolder, session, "LegacyEventLog.xml"));
                Assert.Contains("<product id=\"sm3g\" lang=\"ja\"/>", eventLog);
            }
        }

        [Fact]
        public void AFolderWithoutRecordingsIsHandedToTheOriginalDebriefViewer()
        {
            string folder = Path.Combine(TestFolder.Create(), "no recordings");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Scenario.xml"), EventLog(""));
            File.WriteAllText(Path.Combine(folder, "temp1.wmv"), "webcam");
            string viewer = Path.Combine(TestFolder.Create(), "viewer.sh");
            // The script writes its arguments to "<script>.args"; because "$*" joins arguments
            // with single spaces, the path reads back the same whether it arrived as one argument
            // or two.
            File.WriteAllText(viewer, "#!/bin/sh\necho \"$*\" > \"$0.args\"\n");
            // The script must be executable for the launcher to start it.
            Process.Start("chmod", "+x \"" + viewer + "\"").WaitForExit();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Zalrevel Medical\\DebriefViewer"))
            {
                // OrigPath names the viewer the launcher hands the folder to.
                key.SetValue("OrigPath", viewer);
                key.Flush();
            }

            try
            {
                // The launcher executable is found relative to the test's own output folder.
                string launcher = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin", "SimView Extension Debrief Launcher.exe"));
                Process.Start(new ProcessStartInfo("mono", "\"" + launcher + "\" " + folder) { UseShellExecute = false }).WaitForExit();
                // The viewer may still be running after the launcher exits, so the test polls for
                // up to 100 × 50 ms = 5 seconds.
                for (int i = 0; i < 100 && !File.Exists(viewer + ".args"); i++)
                {
                    System.Threading.Thread.Sleep(50);
                }

                Assert.Equal(folder, File.ReadAllText(viewer + ".args").Trim());
            }
            finally
            {
                // Deleting the key in finally keeps the registry value from leaking into other
                // tests, even when the assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree("Software\\Zalrevel Medical\\DebriefViewer", false);
            }
        }

        /// <summary>
        /// Reaches the four-argument overload with empty strings and no upload callback, so a
        /// folder can be evaluated without a package.
        /// </summary>
        private class FolderLauncher : DebriefLauncherManager
        {
            public ResultEnum Evaluate(string folder)
            {
                return EvaluateDebriefAndLaunch("", folder, "", null);
            }
        }

        [Fact]
        public void SectionLinesWithoutASectionAreSkipped()
        {
            string folder = TestFolder.Create();
            File.WriteAllText(Path.Combine(folder, "videosections.txt"), "[Sections]\r\n\r\nSection:1=0;DS1_temp2.mp4\r\n");
            File.WriteAllText(Path.Combine(folder, "DS1_temp2.mp4"), RecordingFile("", Guid.NewGuid().ToString()));

            // The heading and the blank line are passed over; the one section's recording names no
            // server, so the package goes to the other viewer.
            Assert.Equal(DebriefLauncherManager.ResultEnum.PleaseLaunchDebriefViewer, new FolderLauncher().Evaluate(folder));
        }

        [Fact]
        public void LoadMergedSectionDataDropsRepeatedSessionsAndJoinsARecordSplitAcrossReads()
        {
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            // The first guid appears twice in a row at the start, so the repeat must be dropped.
            string head = "\u0001" + Record("host-a", first) + Record("host-a", first);
            // The second record starts 20 bytes before the 200000-byte read block ends.
            string file = Path.Combine(TestFolder.Create(), "temp2.mp4");
            // The head plus filler comes to 199980 characters, all ASCII and so one byte each,
            // putting the host-b record across the block boundary.
            File.WriteAllText(file, head + new string('x', 200000 - 20 - head.Length) + Record("host-b", second) + "\u0002");

            List<DebriefSection> sections = new DebriefLauncherManager().LoadMergedSectionData(file);

            Assert.Equal(new[] { first, second }, sections.Select(s => s.Avs2SessionGuid));
            Assert.Equal(new[] { "host-a", "host-b" }, sections.Select(s => s.Avs2TargetAddress));
        }
    }
}
