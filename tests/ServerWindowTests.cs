/*
 * Checks that closing the server window shuts down the file transfer host: sGet is expected to
 * hand back a different host after Close than while the window was shown.
 */
using AvsLegacyServer;
using NetFileLib.Wcf.Server;
using Xunit;

namespace AvsLegacySupport.Tests
{
    public class ServerWindowTests
    {
        [Fact]
        public void ClosingTheWindowStopsTheFileTransferService()
        {
            AvsLegacyServerWindow window = new AvsLegacyServerWindow();
            window.Show();
            FileTransferHost running = FileTransferHost.sGet();

            window.Close();

            Assert.True(window.IsDisposed);
            Assert.NotSame(running, FileTransferHost.sGet());
        }
    }
}
