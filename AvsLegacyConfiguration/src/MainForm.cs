/*
 * Runs the configuration window and its command-line shortcut: CommandLineInstallOrUninstall
 * handles /install and /uninstall without any window. Otherwise MainForm builds its controls,
 * loads the saved legacy settings into them and shows each product's status from
 * InstallationManager. Install and Remove call InstallationManager, report any returned errors and
 * refresh the grid. Test and Save both probe the target address with an asynchronous HTTP request.
 * The answer is passed back to the UI thread, and Save writes the settings file only when the
 * server answered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Serialization;
using AvsLegacyConfiguration;
using AvsLegacyConfiguration.Properties;

namespace Simview_Configurator
{
    /// <summary>
    /// Lists the install status of each product, installs and removes legacy support, and edits
    /// the legacy support settings that AVSLegacyLibrary reads.
    /// </summary>
    public class MainForm : Form
    {
        private DataGridView productGrid;
        private Button installButton, removeButton, testButton, saveButton;
        private TextBox targetAddressBox;
        private NumericUpDown keepAliveBox;
        private CheckBox loggingBox;
        private Label connectionLabel;

        /// <summary>
        /// Runs the install or removal asked for on the command line; returns false when neither
        /// /install nor /uninstall is given, so the window opens instead.
        /// </summary>
        public static bool CommandLineInstallOrUninstall()
        {
            // The first element is the program path. Contains needs an exact, case-sensitive
            // match, so "/Install" is ignored, and /install wins when both switches appear.
            string[] args = Environment.GetCommandLineArgs();
            List<string> errors;
            if (args.Contains("/install"))
            {
                errors = InstallationManager.Get().InstallLegacySupport();
            }
            else if (args.Contains("/uninstall"))
            {
                errors = InstallationManager.Get().RemoveLegacySupport();
            }
            else
            {
                return false;
            }

            // Errors go to the console and the method still returns true, so the caller exits
            // without opening the window whether or not the step succeeded.
            foreach (string error in errors)
            {
                Console.WriteLine(error);
            }
            return true;
        }

        public MainForm()
        {
            Text = "AVS Legacy Support Configuration";
            ClientSize = new System.Drawing.Size(520, 400);

            productGrid = new DataGridView();
            productGrid.SetBounds(10, 10, 500, 200);
            // Columns are bound by DataPropertyName to the Product and Status properties of
            // InstallationData; automatic columns would also show the two enable flags.
            productGrid.AutoGenerateColumns = false;
            productGrid.ReadOnly = true;
            productGrid.AllowUserToAddRows = false;
            productGrid.RowHeadersVisible = false;
            productGrid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Product", HeaderText = "Product", Width = 200 });
            productGrid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Status", HeaderText = "Status", Width = 280 });

            installButton = AddButton("Install", 10, 220, InstallButton_Click);
            removeButton = AddButton("Remove", 100, 220, RemoveButton_Click);

            AddLabel("Target address", 10, 270);
            targetAddressBox = new TextBox();
            targetAddressBox.SetBounds(150, 267, 200, 20);
            AddLabel("Keep-alive (minutes)", 10, 300);
            keepAliveBox = new NumericUpDown();
            keepAliveBox.SetBounds(150, 297, 80, 20);
            // NumericUpDown defaults to a 0..100 range. Raising the maximum to 1440 allows up to
            // 24 hours, and assigning a Value below 0 or above 1440 throws
            // ArgumentOutOfRangeException.
            keepAliveBox.Maximum = 1440;
            loggingBox = new CheckBox();
            loggingBox.Text = "Logging";
            loggingBox.SetBounds(150, 325, 100, 20);
            testButton = AddButton("Test", 10, 355, TestButton_Click);
            saveButton = AddButton("Save", 100, 355, SaveButton_Click);
            connectionLabel = AddLabel("", 190, 360);
            connectionLabel.Width = 320;
            // Buttons and labels were already added by AddButton and AddLabel; only the controls
            // built directly here are added now.
            Controls.AddRange(new Control[] { productGrid, targetAddressBox, keepAliveBox, loggingBox });

            // The settings are read once, here, and later edits live only in the controls until a
            // successful Save writes them.
            AVSLegacyLibrary.AVSLegacySupportSettings settings = AVSLegacyLibrary.AVSLegacyLibrary.GetLegacySettings();
            targetAddressBox.Text = settings.TargetAddress;
            keepAliveBox.Value = settings.KeepAlive;
            loggingBox.Checked = settings.Logging;

            RefreshStatus();
        }

        private Button AddButton(string text, int x, int y, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.SetBounds(x, y, 80, 25);
            button.Click += click;
            Controls.Add(button);
            return button;
        }

        private Label AddLabel(string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(x, y, 140, 20);
            Controls.Add(label);
            return label;
        }

        private void RefreshStatus()
        {
            // Each call fetches fresh status and rebinds the grid; a button is enabled when at
            // least one product is in the matching state.
            List<InstallationData> status = InstallationManager.Get().GetInstallationStatus();
            productGrid.DataSource = status;
            installButton.Enabled = status.Any(s => s.EnableInstallLegacySupport);
            removeButton.Enabled = status.Any(s => s.EnableRemoveLegacySupport);
        }

        private void ShowErrors(List<string> errors)
        {
            // The grid is refreshed even when the list is empty, since a successful install or
            // removal changes the status.
            if (errors.Count > 0)
            {
                MessageBox.Show(Resources.ErrorWindowHeader + Environment.NewLine + string.Join(Environment.NewLine, errors), Resources.ErrorWindowTitle);
            }
            RefreshStatus();
        }

        private void InstallButton_Click(object sender, EventArgs e)
        {
            ShowErrors(InstallationManager.Get().InstallLegacySupport());
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            ShowErrors(InstallationManager.Get().RemoveLegacySupport());
        }

        private void TestButton_Click(object sender, EventArgs e)
        {
            TestConnection(false);
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            TestConnection(true);
        }

        /// <summary>
        /// Asks the target address for its start page; the answer arrives in TestConnectionDone.
        /// </summary>
        private void TestConnection(bool addSimView)
        {
            // TestConnectionDone is static and runs away from the UI thread, so this object
            // carries the form and the save flag to it through AsyncState.
            TestConnectionRequest state = new TestConnectionRequest();
            state.form = this;
            state.addSimView = addSimView;
            connectionLabel.Text = "Connecting...";
            try
            {
                state.request = WebRequest.Create(string.Format("http://{0}/", targetAddressBox.Text.Trim()));
                state.request.BeginGetResponse(new AsyncCallback(TestConnectionDone), state);
            }
            catch (UriFormatException)
            {
                // An address that makes no URL cannot answer.
                ConnectionTested(addSimView, false);
            }
        }

        private static void TestConnectionDone(IAsyncResult result)
        {
            TestConnectionRequest state = (TestConnectionRequest)result.AsyncState;
            bool answered;
            try
            {
                // Closing the response releases its connection; only whether a response came back
                // matters, not its content.
                state.request.EndGetResponse(result).Close();
                answered = true;
            }
            catch (WebException ex)
            {
                // An HTTP error status is still an answer from the server.
                answered = ex.Response != null;
            }
            // BeginInvoke moves the result onto the form's UI thread, because the label may only
            // be changed there.
            state.form.BeginInvoke(new Action(() => state.form.ConnectionTested(state.addSimView, answered)));
        }

        private void ConnectionTested(bool addSimView, bool answered)
        {
            // Without an answer nothing is saved, even when Save was pressed.
            if (!answered)
            {
                connectionLabel.Text = addSimView ? "The server did not answer; settings not saved." : "The server did not answer.";
                return;
            }

            connectionLabel.Text = "The server answered.";
            if (addSimView)
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Writes the settings in the XmlSerializer format that GetLegacySettings reads.
        /// </summary>
        private void SaveSettings()
        {
            // The values are read from the controls when the answer arrives, not when the button
            // was pressed, so edits made while connecting are included.
            AVSLegacyLibrary.AVSLegacySupportSettings settings = new AVSLegacyLibrary.AVSLegacySupportSettings();
            settings.TargetAddress = targetAddressBox.Text.Trim();
            settings.KeepAlive = (int)keepAliveBox.Value;
            settings.Logging = loggingBox.Checked;

            string file = AVSLegacyLibrary.AVSLegacyLibrary.LEGACYSUPPORT_SETTINGS_FILE;
            try
            {
                // File.CreateText creates the file at LEGACYSUPPORT_SETTINGS_FILE or truncates it,
                // replacing any earlier settings.
                using (StreamWriter writer = File.CreateText(file))
                {
                    new XmlSerializer(typeof(AVSLegacyLibrary.AVSLegacySupportSettings)).Serialize(writer, settings);
                }
                connectionLabel.Text = "The server answered; settings saved.";
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format(Resources.ERROR_WRITINGFILE, file), Resources.ErrorWindowTitle);
            }
        }
    }
}
