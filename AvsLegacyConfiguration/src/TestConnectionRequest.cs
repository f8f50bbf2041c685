/*
 * Carries the form, the pending web request and the save flag from TestConnection to its static
 * completion callback.
 */
using System.Net;
using System.Windows.Forms;
using AvsLegacyLibrary;
using Simview_Configurator;

namespace AvsLegacyConfiguration
{
    internal class TestConnectionRequest
    {
        public MainForm form { get; set; }
        public WebRequest request { get; set; }
        public bool addSimView { get; set; }
    }
}
