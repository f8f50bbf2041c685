/*
 * Supplies shared helpers for a legacy video link: it reads the link settings, reports connection
 * errors, rewrites session details into a prepared video file and uploads a temporary simulation
 * activity. Settings are stored as XML in a folder under common application data, and each
 * GetTargetAddress call reads that file again. AdjustPreparedInfoVideo copies a prepared file to a
 * work folder and overwrites every complete Recording element in it in place. It then writes the
 * result under a new name and copies it four times, once per suffix, for the given client.
 */
using System;
using System.Text;

using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security;

namespace AVSLegacyLibrary
{
	/// <summary>
	/// Its property names match the element names that AdjustPreparedInfoVideo writes into the
	/// video file.
	/// </summary>
	[Serializable]
	public class Recording
	{
		public string SessionGuid { get; set; }
		public string SessionAddress { get; set; }
	}

    public class AVSLegacyLibrary
    {
        public static string LEGACYSUPPORT_SETTINGS = "avsLegacySupportSettings.txt";
        public static string LEGACYSUPPORT_PATH = @"Zalrevel Medical\AVS Legacy Support";
        public static string SIMVIEW_EXTENSION_SERVICE_NAME = "SimViewExtensionService";
        protected static StreamWriter LogFile = null;

        /// <summary>
        /// Reading this property creates the settings folder if it is missing, so the returned path
        /// can be written to at once.
        /// </summary>
        public static string LEGACYSUPPORT_SETTINGS_FILE
        {
            get
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + LEGACYSUPPORT_PATH ;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path + @"\" + LEGACYSUPPORT_SETTINGS;
            }
        }

        public static string GetTargetAddress()
        {
            return GetLegacySettings().TargetAddress;
        }

        /// <summary>
        /// Any failure, such as a missing file or malformed XML, is swallowed, and the constructor
        /// defaults are returned instead.
        /// </summary>
        public static AVSLegacySupportSettings GetLegacySettings()
        {
            AVSLegacySupportSettings s = new AVSLegacySupportSettings();
            StreamReader r = null;

            try
            {
                r = File.OpenText(AVSLegacyLibrary.LEGACYSUPPORT_SETTINGS_FILE);
                XmlSerializer serializer = new XmlSerializer(typeof(AVSLegacySupportSettings));
                s = (AVSLegacySupportSettings)serializer.Deserialize(r);
                r.Close();
            }
            catch (Exception)
            {
            }

            // Closing here again releases the file when Deserialize throws before the Close inside
            // the try.
            if (r != null)
                r.Close();

            return s;
        }

        public static void Log(string txt)
        {
            AVS2.Client.Log(txt);
        }

        public static void DisplayConnectionError()
        {
            if (MessageBox.Show(string.Format(AvsLegacyLibrary.Properties.Resources.LegacyConnectionProblemText, GetTargetAddress()), AvsLegacyLibrary.Properties.Resources.LegacyConnectionProblemTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                string url = string.Format("http://{0}", GetTargetAddress());
                Process.Start(url);
            }
        }

        /// <summary>
        /// Returns the path of the altered file. Any error is logged and thrown again to the
        /// caller.
        /// </summary>
        public static string AdjustPreparedInfoVideo(string clientIP, string preparedFile, string sessionTarget, string sessionGuid)
        {
            try
            {
                Log("Create folder");
                string workFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Laerdal Medical\Video Server\tempDSPRFiles";
                if (!Directory.Exists(workFolder))
                    Directory.CreateDirectory(workFolder);

                Log("Copy to location");
                // A path that does not exist as given is tried relative to the executable's
                // folder. It is left unchanged if neither location exists.
                if (!File.Exists(preparedFile) && File.Exists(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\" + preparedFile))
                    preparedFile = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\" + preparedFile;
                string workFile = workFolder + @"\tmp.264";
                File.Copy(preparedFile, workFile, true);

                Log("Load contents of workfile");
                // Code page 1252 is single-byte, so character offsets in content line up with byte
                // offsets in the file.
                string content = File.ReadAllText(workFile, Encoding.GetEncoding(1252));

                Log("Create data");
                string data = @"<Recording><SessionAddress>" + sessionTarget + @"</SessionAddress><SessionGuid>" + sessionGuid + @"</SessionGuid></Recording>";
            
                Log("Look for all records");
                int index = -1;
                do
                {
                    // The search restarts one past the previous match. A replacement also begins
                    // with "<Recording", so each placeholder is handled once.
                    index = content.IndexOf(@"<Recording", index + 1);
                    if (index >= 0)
                    {
                        int end = content.IndexOf(@"</Recording", index);
                        // An unterminated element ends the scan and leaves the rest of the content
                        // unchanged.
                        if (end < 0)
                            break;

                        // The replaced span runs from "<Recording" through "</Recording>", so the
                        // file length never changes; e.g. a 90-character span takes the new
                        // element padded with spaces to 90.
                        int len = end - index + ("</Recording>").Length;

                        // A placeholder shorter than the new element cannot be padded to fit. The
                        // throw aborts the whole method before anything is written.
                        if (len < data.Length)
                            throw new Exception("Not enough space in data file to contain the information");
                        string newData = data;
                        int rest = len - newData.Length;
                        // Example: if len is 90 and data is 80 characters, the loop appends 10
                        // spaces.
                        while (rest > 0)
                        {
                            rest--;
                            newData += " ";
                        }
                        content = content.Substring(0, index) + newData + content.Substring(index + len);
                    }
                } while (index != -1);

                Log("Write altered content");
                workFile = workFile + ".2.264"; // This is just to make other process that works with the data load the file again
                File.WriteAllText(workFile, content, Encoding.GetEncoding(1252));

                Log("Copy files to correct location");
                string prepareName = "tempVideo";

                // Existing copies are overwritten. The names differ only in the digit 0 to 3
                // before the client IP.
                File.Copy(workFile, workFolder + @"\" + prepareName + "0_" + clientIP, true);
                File.Copy(workFile, workFolder + @"\" + prepareName + "1_" + clientIP, true);
                File.Copy(workFile, workFolder + @"\" + prepareName + "2_" + clientIP, true);
                File.Copy(workFile, workFolder + @"\" + prepareName + "3_" + clientIP, true);

                return workFile;
            }
            catch (Exception e)
            {
                Log("ERROR IN AdjustPreparedInfoVideo: " + e.ToString());
                throw e;
            }
        }

        /// <summary>
        /// An empty title, including the default, is replaced by the resource text.
        /// </summary>
        public static void UploadTemporarySimulationActivity(string guid, string title = "")
        {
            if (title == "")
                title = AvsLegacyLibrary.Properties.Resources.TempVideoTitleForSimulationActivity;

            // Create temporary file
            string tempFolder = Path.GetRandomFileName();
            tempFolder = Path.Combine(Path.GetTempPath(), tempFolder);
            Directory.CreateDirectory(tempFolder);

            // Write xml
            string xml = "<Simulation Created=\"" + SecurityElement.Escape(DateTime.Now.ToString("s")) + "\">\n";
            xml += "\t<SimulationName>" + SecurityElement.Escape(title) + "</SimulationName>\n";
            xml += "\t<Description/>\n";
            xml += "\t<Recordings/>\n";
            xml += "</Simulation>";
            StreamWriter text = File.CreateText(Path.Combine(tempFolder, "simulationactivity.xml"));
            text.Write(xml);
            text.Close();

            // Upload temporary file for this file
            AVS2.Client.AddFiles(guid, tempFolder);

            // Remove file again
            Directory.Delete(tempFolder, true);
        }
    }

    /// <summary>
    /// XmlSerializer builds objects through the parameterless constructor, so any element missing
    /// from the settings file keeps its default here.
    /// </summary>
    [Serializable()]
    public class AVSLegacySupportSettings
    {
        public AVSLegacySupportSettings()
        {
            this.TargetAddress = "192.168.1.100";
            this.KeepAlive = 5; //in minutes
            this.Logging = true;
        }

        public string TargetAddress { get; set; }
        public int KeepAlive { get; set; }
        public bool Logging { get; set; }
    }
}
