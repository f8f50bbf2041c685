/*
 * Tests AVS2.Client and AVS2.Debrief against a StubService and the registry. They cover a
 * session's whole life, the temporary simulation activity upload, finding the viewer URL, and
 * rejected ids, hosts and ports. Client is called through static members, so its connection state
 * carries over from call to call. Each test therefore connects or calls Init itself before its
 * requests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AVS2;
using Microsoft.Win32;
using Xunit;

namespace AvsLegacySupport.Tests
{
    public class ClientTests
    {
        [Fact]
        public void ASessionsWholeLifeReachesTheService()
        {
            using (StubService service = new StubService())
            {
                string folder = TestFolder.Create();
                // One file at the top and one in a subfolder: further down, both are read back
                // directly in the session's stored folder.
                File.WriteAllText(Path.Combine(folder, "events.xml"), "<simtest/>");
                Directory.CreateDirectory(Path.Combine(folder, "sub"));
                File.WriteAllText(Path.Combine(folder, "sub", "notes.txt"), "notes");
                string single = Path.Combine(TestFolder.Create(), "single.txt");
                File.WriteAllText(single, "one");
                string video = Guid.NewGuid().ToString();

                Assert.True(Client.Connect(service.Address, false));
                string session = Client.SessionIDAsString();
                Assert.True(Client.StartRecording(session));
                Assert.True(Client.PauseRecording(session));
                Assert.True(Client.ResumeRecording(session));
                Assert.True(Client.StopRecording(session));
                Assert.True(Client.AddFiles(session, folder));
                // The target name, with a space, '&' and '=', has to reach the service unchanged,
                // as the read of "a b&c=d.txt" further down shows.
                Assert.True(Client.AddFile(session, single, "a b&c=d.txt"));
                Assert.True(Client.ImportVideoSession(session, video, 75));

                // HasAwoken is reset so that only this KeepAlive can set it, and the wait allows
                // up to 100 × 50 ms = 5 s.
                Client.HasAwoken = false;
                Client.KeepAlive();
                for (int i = 0; i < 100 && !Client.HasAwoken; i++)
                {
                    Thread.Sleep(50);
                }
                Assert.True(Client.HasAwoken);

                Assert.Contains("Closed: no", service.Details(session));
                Assert.True(Client.SessionClose(session));
                Assert.True(Client.Disconnect(session));
                Assert.False(Client.IsConnected);
                // Disconnect forgets the host: what is asked after it reaches no server and fails.
                Assert.False(Client.StartRecording(session));
                Assert.False(Client.SessionClose(session));
                Assert.False(Client.ImportVideoSession(session, video));
                Assert.False(Client.AddFile(session, single));

                string details = service.Details(session);
                Assert.Contains("Closed: yes", details);
                // Start, Pause, Resume and Stop are expected to arrive as start, stop, start,
                // stop, so pause is sent as stop and resume as start.
                Assert.Contains("<li>start</li>\n<li>stop</li>\n<li>start</li>\n<li>stop</li>", details);
                // The 75 passed to ImportVideoSession comes back as "at 75 seconds".
                Assert.Contains(video + " at 75 seconds", details);
                string stored = Path.Combine(service.FileFolder, session);
                Assert.Equal("<simtest/>", File.ReadAllText(Path.Combine(stored, "events.xml")));
                Assert.Equal("notes", File.ReadAllText(Path.Combine(stored, "notes.txt")));
                Assert.Equal("one", File.ReadAllText(Path.Combine(stored, "a b&c=d.txt")));
            }
        }

        [Fact]
        public void UploadTemporarySimulationActivityUsesTheResourceTitleWhenNoneIsGiven()
        {
            using (StubService service = new StubService())
            {
                Assert.True(Client.Connect(service.Address, false));
                string session = Client.SessionIDAsString();

                AVSLegacyLibrary.AVSLegacyLibrary.UploadTemporarySimulationActivity(session);
                // Both calls write the same simulationactivity.xml, so each call's content is read
                // right after that call.
                string untitled = File.ReadAllText(Path.Combine(service.FileFolder, session, "simulationactivity.xml"));
                AVSLegacyLibrary.AVSLegacyLibrary.UploadTemporarySimulationActivity(session, "Airway <1>");
                string titled = File.ReadAllText(Path.Combine(service.FileFolder, session, "simulationactivity.xml"));
                // Disconnect comes before the asserts, so the client is left disconnected even
                // when one of them fails.
                Client.Disconnect(session);

                Assert.Contains("<SimulationName>Legacy Recording</SimulationName>", untitled);
                // The given title is XML-escaped, so '<' and '>' become &lt; and &gt;.
                Assert.Contains("<SimulationName>Airway &lt;1&gt;</SimulationName>", titled);
            }
        }

        [Fact]
        public void TheViewerUrlIsFoundWhileTheViewerRunsAndHasSetItsPort()
        {
            // A copy of /bin/sleep named avsLite is the fake viewer, and its argument "30" keeps
            // it running for 30 seconds.
            string viewer = Path.Combine(TestFolder.Create(), "avsLite");
            File.Copy("/bin/sleep", viewer);
            Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Zalrevel Medical\\SimViewer", "InstallPath", viewer);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Zalrevel Medical\\SimViewer"))
            {
                key.SetValue("ServerName", "localhost");
                key.DeleteValue("Port", false);
            }
            // The viewer is not running yet, so no URL can be found.
            Assert.False(Debrief.UpdateSimViewerURL(viewer));

            Process running = Process.Start(viewer, "30");
            try
            {
                // The viewer is running now, but with no Port value set the URL is still not
                // found.
                Assert.False(Debrief.UpdateSimViewerURL(viewer));
                Registry.SetValue("HKEY_CURRENT_USER\\Software\\Zalrevel Medical\\SimViewer", "Port", 8080);
                Assert.True(Debrief.tryUpdateSimViewerURL(Guid.NewGuid().ToString()));
                // ServerName and Port are expected to be joined as "localhost:8080".
                Assert.Equal("localhost:8080", Debrief.SimViewerURL);
            }
            finally
            {
                // The fake viewer is killed and both registry keys are deleted whether or not the
                // asserts passed.
                running.Kill();
                Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Zalrevel Medical\\SimViewer", false);
                Registry.CurrentUser.DeleteSubKeyTree("Software\\Zalrevel Medical\\SimViewer", false);
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("not a guid")]
        [InlineData("00000000-0000-0000-0000-000000000000")]
        public void SetSessionIdLeavesTheClientDisconnectedForAnUnusableId(string id)
        {
            // A valid id first leaves the client connected, so the later false shows that a bad id
            // also clears the connection.
            Assert.True(Client.SetSessionID(Guid.NewGuid().ToString()));
            Assert.False(Client.SetSessionID(id));
            Assert.False(Client.IsConnected);
        }

        [Fact]
        public void InitTrimsSlashesFromTheHost()
        {
            Client.Init("first.example/");
            // The trailing slash is trimmed, but the host given with a leading slash is expected
            // to be rejected.
            Assert.Equal("first.example", Client.HostName);
            Assert.False(Client.Init("/first.example"));
            Assert.True(Client.Init("second.example"));
        }

        [Fact]
        public void ConnectFailsAgainstAClosedPort()
        {
            string address;
            using (StubService service = new StubService())
            {
                // The address is kept from a service that the using block has already disposed, so
                // Connect below targets a port where that service is gone.
                address = service.Address;
            }
            Assert.False(Client.Connect(address, false));
            Assert.False(Client.IsConnected);
        }

        [Fact]
        public void RequestsForAnUnknownSessionFail()
        {
            using (StubService service = new StubService())
            {
                // Init only, with no Connect, and a random GUID that the service never created, so
                // every request below is expected to fail.
                Client.Init(service.Address);
                string unknown = Guid.NewGuid().ToString();
                Assert.False(Client.StartRecording(unknown));
                Assert.False(Client.SessionClose(unknown));
                Assert.False(Client.ImportVideoSession(unknown, Guid.NewGuid().ToString()));
                Assert.False(Client.AddFile(unknown, typeof(ClientTests).Assembly.Location));
            }
        }
    }
}
