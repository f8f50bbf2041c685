/*
 * Shared fixtures: a local web service process with its own file folder, throwaway temp folders,
 * and a guard that sets the legacy settings file and restores it. Each fixture that changes
 * outside state undoes it in Dispose, except the temp folders, which are left in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The tests share the registry, the legacy settings file and AVS2.Client's static session.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvsLegacySupport.Tests
{
    /// <summary>
    /// Runs the stand-in web service on a free loopback port, with its files in a new folder.
    /// </summary>
    public sealed class StubService : IDisposable
    {
        private readonly Process process;
        public string Address { get; private set; }
        public string FileFolder { get; private set; }

        public StubService()
        {
            // Binding to port 0 lets the OS pick a free loopback port; the probe is stopped so the
            // service can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Address = "127.0.0.1:" + port;
            FileFolder = TestFolder.Create();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AvsWebService.exe");
            // The service takes the port and the file folder as arguments; standard output is
            // redirected to learn when it is up.
            process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", exe, port, FileFolder))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the service writes its first line, which the tests take as the signal
            // that it is listening.
            process.StandardOutput.ReadLine();
        }

        /// <summary>The details page of a session, or null when the service answers 404.</summary>
        public string Details(string sessionId)
        {
            try
            {
                return new WebClient().DownloadString("http://" + Address + "/Simulation/Details/" + sessionId);
            }
            catch (WebException)
            {
                return null;
            }
        }

        public string[] SessionFolders()
        {
            // One subfolder per session the service stored.
            return Directory.GetDirectories(FileFolder);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    public static class TestFolder
    {
        public static string Create()
        {
            // A new guid in each name gives every call its own empty folder; nothing deletes it.
            string folder = Path.Combine(Path.GetTempPath(), "avslegacy-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Puts the legacy settings file in a given state and restores the earlier file afterwards.
    /// </summary>
    public sealed class LegacySettingsFile : IDisposable
    {
        private readonly string file = AVSLegacyLibrary.AVSLegacyLibrary.LEGACYSUPPORT_SETTINGS_FILE;
        private readonly string saved;

        public LegacySettingsFile(string contents)
        {
            // A null saved value means there was no file beforehand, so Dispose deletes the file
            // instead of restoring it.
            saved = File.Exists(file) ? File.ReadAllText(file) : null;
            if (contents == null)
            {
                // File.Delete does not throw when the file is already missing.
                File.Delete(file);
            }
            else
            {
                File.WriteAllText(file, contents);
            }
        }

        public static string Xml(string targetAddress, int keepAlive, bool logging)
        {
            // The boolean is lower-cased to "true" or "false", the form XML serialization accepts.
            return "<?xml version=\"1.0\"?>\n<AVSLegacySupportSettings><TargetAddress>" + targetAddress + "</TargetAddress><KeepAlive>"
                + keepAlive + "</KeepAlive><Logging>" + logging.ToString().ToLower() + "</Logging></AVSLegacySupportSettings>";
        }

        public void Dispose()
        {
            if (saved == null)
            {
                File.Delete(file);
            }
            else
            {
                File.WriteAllText(file, saved);
            }
        }
    }
}
