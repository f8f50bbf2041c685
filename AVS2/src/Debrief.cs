/*
 * Launches a web debriefing page and finds the address of a locally running viewer from the
 * registry, and it drives a remote session through HTTP calls to a web service. Debrief shares
 * SimViewerURL and an error buffer across its static methods. Client keeps the host name and
 * session GUID in static state: Init or Connect must set the host first, Connect creates the
 * session, and the recording, upload, import and close calls then address that host. Most server
 * calls run under one shared lock, KeepAlive runs without it, and Log optionally appends each
 * message to a file under the common application data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Linq;
using System.Net;

namespace AVS2
{
    /// <summary>
    /// Static helpers for the debrief side; all state is static, so every caller in the process
    /// sees the same viewer URL and error text.
    /// </summary>
    public class Debrief
    {
        /// <summary>
        /// Holds the last address found by UpdateSimViewerURL, as "server:port"; it stays empty
        /// until a lookup succeeds and keeps its old value when a later lookup fails.
        /// </summary>
        private static string simViewerURL = "";
        /// <summary>
        /// Collects the reasons a viewer lookup failed so tryUpdateSimViewerURL can show them in
        /// one message box.
        /// </summary>
        private static StringBuilder errorMessages = new StringBuilder();

        public static void startDebriefApp(string sessionId, string hostName)
        {
            string url = string.Format("http://{0}/Simulation/Details/{1}", hostName, sessionId);

            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                // A Win32Exception from the shell start is dropped, so the call returns normally
                // without a page shown; any other exception is rethrown to the caller.
                if (ex is System.ComponentModel.Win32Exception)
                {
                    // Consume, as default browser may be different
                }
                else
                {
                    throw;
                }
            }
        }
        public static string SimViewerURL
        {
            get { return simViewerURL; }
        }

        /// <summary>
        /// Clears the error buffer, looks up the install path, then reads the viewer's address;
        /// each failure shows one message box and returns false. getSimViewerPath adds nothing to
        /// errorMessages, so a failed path lookup shows only the heading line.
        /// </summary>
        public static bool tryUpdateSimViewerURL(string sessionId)
        {
            errorMessages.Clear();

            string exe = getSimViewerPath();
            if(string.IsNullOrEmpty(exe))
            {
                MessageBox.Show("An error occurred when trying to start the local debriefing viewer\n" + errorMessages.ToString());
                return false;
            }

            if (!UpdateSimViewerURL(exe, ""))
            {
                MessageBox.Show("An error occurred when trying to start the local debriefing viewer\n" + errorMessages.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the install path from the machine hive; when the key is missing, OpenSubKey
        /// returns null and the GetValue call throws, which sends control to the fallback.
        /// </summary>
        public static string getSimViewerPath(){
            string exe = "";

            try
            {
                // The cast throws if the value is not a string, which also lands in the catch; a
                // missing value gives null, which the caller's IsNullOrEmpty check treats as not
                // found.
                exe = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Zalrevel Medical\SimViewer").GetValue("InstallPath");
            }
            catch
            {
                // The fallback builds a path relative to the application's base directory, and
                // only when the checked file exists; otherwise the result is the empty string.
                if(File.Exists(@"E:\Projects\Unified\simbox\avs2\avsLite\browser\bin\Debug\avsLite.exe"))
                {
                    exe = AppDomain.CurrentDomain.BaseDirectory + @"\..\..\..\..\simbox\avs2\avsLite\browser\bin\Debug\avsLite.exe";
                }
                else
                {
                    exe = "";
                }
            }
            return exe;
        }

        /// <summary>
        /// Succeeds only when a process with the viewer's name is running and has written a Port
        /// value in the user hive. Example: ServerName "localhost" and Port 8080 give simViewerURL
        /// "localhost:8080".
        /// </summary>
        public static bool UpdateSimViewerURL(string exeFile, string arguments = "")
        {
            if (Process.GetProcessesByName("avsLite").Count() > 0)
            {
                // The key is opened with CreateSubKey so it exists; a viewer that has not written
                // its Port value yet is reported like one that is not started.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Zalrevel Medical\SimViewer"))
                {
                    string server = (string)key.GetValue("ServerName");
                    object port = key.GetValue("Port");
                    if (port != null)
                    {
                        // A missing ServerName makes server null, and the concatenation then
                        // yields just ":" plus the port.
                        simViewerURL = server + ":" + port.ToString();
                        return true;
                    }
                }
                errorMessages.AppendLine("SimViewer has not set its port!");
            }else{
                errorMessages.AppendLine("SimViewer is not started!");
            }           
            // Both failures append to the static errorMessages, which tryUpdateSimViewerURL clears
            // before each try.
            return errorMessages.Length == 0;
        }
    }

    /// <summary>
    /// Static client for the session web service; one host and one session exist per process,
    /// shared by every caller.
    /// </summary>
    public class Client
    {

        /// <summary>
        /// Serializes the session calls and the zip writing, so two server requests from this class
        /// that take it never overlap.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Separate lock for the log file, so logging inside a section that holds lockObject cannot
        /// wait on it.
        /// </summary>
        private static object lockLogFile = new object();

        /// <summary>
        /// Starting folder for the save dialog; MakeSessionFile sets it to the user's documents
        /// folder the first time it is still null.
        /// </summary>
        public static string SessionSavePath = null;

        /// <summary>
        /// Off by default, and while off Log returns at once and writes nothing.
        /// </summary>
        public static bool loggingEnabled = false;
        private static string hostName;
        public static string HostName { get { return hostName; } set { hostName = value; } }

        private static string BaseURL
        {
            get
            {
                return string.Format("http://{0}/avsWebService/", HostName);
            }
        }

        private static bool IsInitialized
        {
            get
            {
                // Disconnect sets HostName to "", so after it this is false until Init sets a host
                // again.
                return !string.IsNullOrEmpty(HostName);
            }
        }

        
        /// <summary>
        /// Set by KeepAlive just before the asynchronous request starts, and cleared when its
        /// callback runs or when starting it throws.
        /// </summary>
        private static bool busyWakingUp = false;
        public static bool IsBusyWakingUp { get { return busyWakingUp; } }
        /// <summary>
        /// Set only when a keepalive response arrives; callers may reset it through HasAwoken to
        /// watch for the next one.
        /// </summary>
        private static bool awoken = false;
        public static bool HasAwoken {  get { return awoken; } set { awoken = value; } }

        private static Guid sessionID = Guid.Empty;
        /// <summary>
        /// Guid.Empty means no session; the setter is private, so only SetSessionID,
        /// ConnectToServer and Disconnect change it.
        /// </summary>
        public static Guid SessionID
        {
            get { return sessionID; }

            private set
            {
                if(sessionID != value)
                {
                    sessionID = value;
                }
            }
        }



        /// <summary>
        /// Clears the session before parsing, so any rejected input leaves the client disconnected.
        /// Examples: null or "" return false at once, a malformed string is logged and returns
        /// false, and a string that parses to Guid.Empty also returns false.
        /// </summary>
        public static bool SetSessionID(string ID)
        {
            Log(string.Format("Setting SessionID to {0}", ID));

            SessionID = Guid.Empty;
            if (string.IsNullOrEmpty(ID))
                return false;
            try
            {
                Guid val = Guid.Parse(ID);
                if(val != Guid.Empty)
                {
                    SessionID = val;
                }
            }
            catch
            {
                Log(string.Format("Errror parsing Session ID: {0}", ID));
            }

            
            return SessionID != Guid.Empty;
        }

        public static string SessionIDAsString()
        {
            Log(string.Format("Returning SessionIDAsString: {0}", SessionID.ToString()));
            // Guid.ToString with no format gives the hyphenated form with 32 hex digits.
            return SessionID.ToString();
        }

        public static bool IsConnected
        {
            get
            {
                return SessionID != Guid.Empty;
            }
        }


        /// <summary>
        /// Strips leading and trailing slashes, so "srv/" and "/srv/" both become "srv". Returns
        /// true only when the stored host changed; the session ID is not touched here.
        /// </summary>
        public static bool Init(string host)
        {
            host = host.Trim('/');
            if(HostName != host)
            {
                HostName = host;
                Log("AVS2.Init: New host name = '" + host + "'");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a request for BaseURL plus the given path and query, with the given method and a
        /// JSON content type.
        /// </summary>
        private static System.Net.WebRequest CreateRequest(string url, string method)
        {
            
            // An empty HostName makes every request builder return null instead of throwing. The
            // recording, close, import and upload calls then report a failure.
            if(!IsInitialized)
            {
                Log("AVS2.CreateRequest: AVS2 connection not initialized");
                return null;
            }

            System.Net.WebRequest request = System.Net.WebRequest.Create(string.Format("{0}{1}", BaseURL, url));

            if (request != null)
            {
                request.Method = method;
                request.ContentType = @"application/json";
            }

            return request;
        }

        /// <summary>
        /// Writes each message to the console and appends it, with a millisecond timestamp, to a
        /// log file when logging is on.
        /// </summary>
        public static void Log(string txt)
        {
            if (!loggingEnabled)return;

            lock(lockLogFile)
            {
                try
                {
                    // The writer is opened for this message and closed again below, so the file is
                    // never held open between messages; the field is only non-null while the lock
                    // is held.
                    if (logWriter == null)
                    {
                        string dataDir = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Zalrevel Medical\\AVS Legacy Support\\";
                        System.IO.Directory.CreateDirectory(dataDir);
                        string logFile = dataDir + "SimViewExtension.log";
                        logWriter = System.IO.File.AppendText(logFile);
                    }

                    Console.WriteLine(txt + System.Environment.NewLine);

                    if (logWriter != null)
                    {
                        logWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " >> " + txt + System.Environment.NewLine);
                        logWriter.Flush();
                        logWriter.Close();
                        logWriter = null;
                    }
                }
                catch(System.IO.IOException)
                {
                }
            }
        }

        /// <summary>
        /// Establish a session with the server
        /// </summary>
        /// <returns>True if a session is created, false otherwise</returns>
        private static bool ConnectToServer(bool checkDiskSpace)
        {
            // Posts a session_create request and stores the GUID the server returns as the
            // session.
            Log("ConnectToServer(): ENTER");

            // clientTime is the current UTC time as a Windows file time (100-nanosecond ticks
            // since 1601), and caller_id comes from GetCallerId, which may write the registry on
            // first use.
            string url = string.Format(@"session_create?caller_id={0}&clientTime={1}&checkDiskSpace={2}",
                                       GetCallerId(),
                                       DateTime.UtcNow.ToFileTimeUtc(),
                                       checkDiskSpace ? "true" : "false");

            Log(string.Format("ConnectToServer(): Create request: {0}", url));
            System.Net.WebRequest request = CreateRequest(url, @"POST");


            if (request != null)
            {
                try
                {
                    // Post for empty data
                    request.ContentLength = 0;

                    // Get responce
                    Log("ConnectToServer(): Get response");
                    using (System.Net.WebResponse response = request.GetResponse())
                    {
                        Log("ConnectToServer(): Got response from server.");
                        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        using (StreamReader responseReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                        {
                            string responseResult = responseReader.ReadToEnd();
                            // The body must be a JSON string holding a GUID; anything the
                            // serializer cannot turn into a Guid lands in the general catch and
                            // clears the session.
                            SessionID = (Guid)serializer.Deserialize(responseResult, typeof(Guid));
                        }

                        Log("ConnectToServer(): SUCCESS");
                        return SessionID != Guid.Empty;
                    }
                }
                catch (System.Net.WebException ex)
                {
                    Log("ConnectToServer(): Error occurred when asking fo a SessionID!");
                    LogWebException(ex);

                    // On a web error the server's message and body are logged first, then the
                    // session is cleared so IsConnected reports false.
                    SessionID = Guid.Empty;
                    Log("ConnectToServer(): FAILED");
                    return false;
                }
                catch
                {
                    Log("SessionID error, something else!");
                    SessionID = Guid.Empty;
                    Log("ConnectToServer(): FAILED");
                    return false;
                }
                

            }
            else
            {
                // Reached when CreateRequest returned null because no host is set.
                Log("ConnectToServer(): EXIT");
                return true;
            }

        }

        /// <summary>
        /// Initialize this class with host and connect to the server
        /// </summary>
        /// <param name="host">Host url</param>
        /// <returns>True if a SessionID is found</returns>
        public static bool Connect(string host, bool checkDiskSpace)
        {
            // Holding the lock across Init and the request keeps another server call from using a
            // half-set host.
            lock (lockObject)
            {
                Log(string.Format("Connect to AVS2: {0}!", host));
                if (IsConnected)
                {
                    Log("AVS2.Connect(): Warning! IsConnected == true");
                }

                // The return values of Init and ConnectToServer are ignored; the result is read
                // from IsConnected after the lock is released.
                Init(host);
                ConnectToServer(checkDiskSpace);
            }
            return IsConnected;
        }


        /// <summary>
        /// Asks the server to close the session, then always forgets the session and host, so later
        /// requests return null until Init or Connect sets a host again.
        /// </summary>
        public static bool Disconnect(string ID)
        {
            Log(string.Format("Disconnecting... {0} !", ID));

            if (string.IsNullOrEmpty(ID))
                return false;

            try
            {
                lock (lockObject)
                {
                    // With no host set, the request is null and nothing is sent; the call then
                    // still returns true, since the finally block clears the session.
                    System.Net.WebRequest request = CreateRequest(string.Format(@"session_close?id={0}", ID), @"POST");
                    if (request != null)
                    {
                        // Post for empty data
                        request.ContentLength = 0;
                        using (System.Net.WebResponse responce = request.GetResponse())
                        {
                            // The response is only opened and disposed; a non-success status
                            // surfaces as a WebException instead.
                            long responseLength = responce.ContentLength;
                        }
                    }

                }

            }
            catch (System.Net.WebException ex)
            {
                Log("Error occurred when disconnecting session!");
                LogWebException(ex);

                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on success and on every failure, so even a failed close leaves the client
                // disconnected.
                SessionID = Guid.Empty;
                HostName = "";
            }

            return !IsConnected;
        }

        #region CLIENT RECORDING COMMANDS

        /// <summary>
        /// Sends "start" for the given session; any exception becomes false.
        /// </summary>
        public static bool StartRecording(string ID)
        {
            try
            {
                if (string.IsNullOrEmpty(ID))
                    return false;

                Log(string.Format("Starting Recording for: {0}...!", ID));

                return SendRecordingCommand(ID, "start");
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Pausing sends the same "stop" command as StopRecording, so the server sees no difference
        /// between the two.
        /// </summary>
        public static bool PauseRecording(string ID)
        {
            try
            {
                if (string.IsNullOrEmpty(ID))
                    return false;

                Log(string.Format("Pausing Recording for: {0}...!", ID));
                return SendRecordingCommand(ID, "stop");
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Resume a recording
        /// </summary>
        /// <param name="ID">The id of the recording</param>
        public static bool ResumeRecording(string ID)
        {
            try
            {
                if (string.IsNullOrEmpty(ID))
                    return false;

                Log(string.Format("Resuming Recording for: {0}...!", ID));
                // Resuming reuses the "start" command of StartRecording.
                return SendRecordingCommand(ID, "start");
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Sends "stop"; the ID check sits outside the try, unlike in the other three recording
        /// methods.
        /// </summary>
        public static bool StopRecording(string ID)
        {
            if (string.IsNullOrEmpty(ID))
                return false;

            try
            {
                Log(string.Format("Stopping Recording for: {0}...!", ID));
                return SendRecordingCommand(ID, "stop");
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts session_record with the ID and command under the shared lock; returns true only
        /// when a response arrives without an exception.
        /// </summary>
        private static bool SendRecordingCommand(string ID, string command)
        {
            try
            {
                if (string.IsNullOrEmpty(ID))
                    return false;

                lock (lockObject)
                {
                    System.Net.WebRequest request = CreateRequest(string.Format(@"session_record?id={0}&command={1}", ID, command), @"POST");
                    if (request != null)
                    {
                        // Post for empty data
                        request.ContentLength = 0;
                        using (System.Net.WebResponse responce = request.GetResponse())
                        {
                            long responseLength = responce.ContentLength;
                        }
                    }
                    else
                        return false;

                }

                return true;
            }
            catch (System.Net.WebException ex)
            {
                // A WebException is logged with the server's text and then falls through to the
                // final return false.
                Log("Error occurred when starting recording!");
                LogWebException(ex);
            }
            catch
            {
                return false;
            }

            return false;
        }


        /// <summary>
        /// Logs the web exception correctly for http/web server
        /// </summary>
        /// <param name="webException">The web exception.</param>
        private static void LogWebException(WebException webException)
        {
            string message = webException.Message;
            // The cast assumes an HTTP response; for failures with no response, such as a refused
            // connection, Response is null and only the message is logged.
            HttpWebResponse webResponse = (HttpWebResponse)webException.Response;

            if (message.Trim().Length > 0)
            {
                Log("Response from video server: " + message);
            }

            if (webResponse != null)
            {
                using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
                {
                    string details = reader.ReadToEnd();

                    if (details.Trim().Length > 0)
                    {
                        Log("Response body from video server: " + details);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Sends the same session_close request as Disconnect but leaves SessionID and HostName
        /// unchanged.
        /// </summary>
        public static bool SessionClose(string ID)
        {
            if (string.IsNullOrEmpty(ID))
                return false;

            try
            {
                lock (lockObject)
                {
                    System.Net.WebRequest request = CreateRequest(string.Format(@"session_close?id={0}", ID), @"POST");
                    if (request != null)
                    {
                        // Post for empty data
                        request.ContentLength = 0;
                        using (System.Net.WebResponse responce = request.GetResponse())
                        {
                            long responseLength = responce.ContentLength;
                        }
                    }
                    else
                        return false;

                }

                return true;
            }
            catch (System.Net.WebException ex)
            {
                Log("Error occurred when closing session!");
                LogWebException(ex);
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Uploads every file under the folder and its subfolders, stopping at the first failed
        /// upload. A missing or unreadable folder uploads nothing and still returns true.
        /// </summary>
        public static bool AddFiles(string ID, string folder)
        {
            if (string.IsNullOrEmpty(ID))
                return false;

            lock (lockObject)
            {
                if (Directory.Exists(folder))
                {
                    string[] files = tryGetFiles(folder);
                    if(files != null)
                    {
                        foreach (string file in files)
                        {
                            using (FileStream fileStream = File.OpenRead(file))
                            {
                                // Only the bare file name is sent, so files in different
                                // subfolders with the same name reach the server under the same
                                // name. An exception from opening a file is not caught here and
                                // reaches the caller.
                                if (!WriteFileToServer(ID, Path.GetFileName(file), fileStream))
                                    return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Uploads under the file's own name, e.g. "C:\data\log.txt" is sent as "log.txt".
        /// </summary>
        public static bool AddFile(string ID, string fullName)
        {
            return AddFile(ID, fullName, Path.GetFileName(fullName));
        }

        public static bool AddFile(string ID, string fullName, string fileName)
        {
            if (string.IsNullOrEmpty(ID))
                return false;

            lock (lockObject)
            {
                // A file that does not exist is skipped and the method still returns true.
                if (File.Exists(fullName))
                {
                    using (FileStream fileStream = File.OpenRead(fullName))
                    {
                        if (!WriteFileToServer(ID, fileName, fileStream))
                            return false;
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// Asks the user whether to save, then zips every file under sourceFolder into the chosen
        /// .ssx file with the session ID as the archive comment. The wording differs when
        /// recordingEnabled is true.
        /// </summary>
        public static bool MakeSessionFile(string ID, string sourceFolder, bool recordingEnabled)
        {
            string saveCaptionText = "";
            string saveText = "";
            if (recordingEnabled)
            {
                saveCaptionText = "Server not responding";
                saveText = "The server is not responding!\nWould you like to save the session now?";
            }
            else
            {
                saveCaptionText = "Save Session Files";
                saveText = "Would you like to save the session now?";

            }

            if (DialogResult.OK == MessageBox.Show(null, saveText, saveCaptionText, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation))
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Debriefing Files (*.ssx) |*.ssx";
                saveFileDialog.FilterIndex = 0;
                if (SessionSavePath == null)
                {
                    SessionSavePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                saveFileDialog.InitialDirectory = SessionSavePath;
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    lock (lockObject)
                    {
                        bool saved = false;
                        using (FileStream fs = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write))
                        {
                            ICSharpCode.SharpZipLib.Zip.ZipOutputStream zos = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fs);
                            // Leaves the FileStream open when the zip stream closes, so the outer
                            // using block still owns it and the file can be deleted afterwards.
                            zos.IsStreamOwner = false;
                            // Deflate level 3 on the library's 0 to 9 scale.
                            zos.SetLevel(3);
                            zos.SetComment(ID);
                            if (System.IO.Directory.Exists(sourceFolder))
                            {
                                string[] sourceFileNames = tryGetFiles(sourceFolder);
                                if (sourceFileNames != null)
                                {
                                    bool writeFailed = false;

                                    try
                                    {
                                        foreach (string fileName in sourceFileNames)
                                        {
                                            // The entry name is the path relative to sourceFolder,
                                            // which assumes no trailing separator on the folder.
                                            // Example: folder "C:\s" and file "C:\s\a\b.txt" give
                                            // "a\b.txt".
                                            ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fileName.Substring(sourceFolder.Length+1));
                                            using (FileStream inputStream = System.IO.File.OpenRead(fileName))
                                            {
                                                // Each file is read whole into memory, and its size
                                                // is set on the entry before the entry is written.
                                                byte[] buffer = new byte[inputStream.Length];
                                                inputStream.Read(buffer, 0, buffer.Length);
                                                entry.Size = inputStream.Length;
                                                inputStream.Close();

                                                zos.PutNextEntry(entry);
                                                zos.Write(buffer, 0, buffer.Length);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        writeFailed = true;
                                    }
                                    finally
                                    {

                                        // Finish writes the zip central directory even when a file
                                        // failed, so the stream is always closed properly before
                                        // the failed file is deleted below.
                                        zos.Finish();
                                        zos.Close();
                                    }
                                    if (!writeFailed)
                                    {
                                        MessageBox.Show("The session data is now saved!");
                                        saved = true;
                                    }
                                }
                            }
                        }
                        // A folder that cannot be read, or a failed write, leaves no file behind.
                        if (!saved)
                        {
                            File.Delete(saveFileDialog.FileName);
                            MessageBox.Show("The session data could not be saved!");
                            return false;
                        }
                    }
                }
            }

            // This returns true when the session is saved or the user cancels.
            return true;
        }

        /// <summary>
        /// Writes the file to server.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileStream">The file stream.</param>
        private static bool WriteFileToServer(string ID, string fileName, Stream fileStream)
        {
            Log(string.Format("WriteFileToServer: id={0}, fileName={1}", ID, fileName));

            try
            {
                string encodedFileName = fileName == null ? null : Uri.EscapeDataString(fileName);
                System.Net.WebRequest request = CreateRequest(string.Format(@"session_add_file?id={0}&file_name={1}", ID, encodedFileName), @"PUT");
                if (request != null)
                {
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        // Copies from the stream's current position to its end.
                        fileStream.CopyTo(requestStream);
                    }

                    // The response is disposed unread; an error status throws a WebException,
                    // which is caught below and gives false.
                    request.GetResponse().Dispose();
                }
                else
                    return false;
            }
            catch(Exception ex)
            {
                Log(string.Format("ERROR DURING FILE UPLOAD: \nMessage: {0}\nException: {1}",ex.Message, ex.InnerException));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the whole file into a new array and closes it; exceptions from opening or reading
        /// propagate to the caller.
        /// </summary>
        private static byte[] tryGetFileData(string fileName)
        {
            Stream fs = File.Open(fileName, FileMode.Open);
            
                byte[] data = new byte[fs.Length];
                fs.Read(data, 0, (int)(fs.Length));
                fs.Close();
                return data;
        }

        /// <summary>
        /// Lists all files under the folder recursively and returns null on any error, such as a
        /// subfolder that cannot be read.
        /// </summary>
        private static string[] tryGetFiles(string folder)
        {
            string[] files =  null;

            try
            {

                files = Directory.GetFiles(folder, "*.*", System.IO.SearchOption.AllDirectories);
            }
            catch
            {
                return null;
            }
            return files;
        }

        /// <summary>
        /// Posts session_importvideo with the session, the video ID and a time value that defaults
        /// to 0; returns false on empty IDs, with no host set, or on any exception.
        /// </summary>
        public static bool ImportVideoSession(string id, string videoId, int timeStamp = 0)
        {
            if (string.IsNullOrEmpty(id))
                return false;

            if (string.IsNullOrEmpty(videoId))
                return false;

            try
            {
                lock (lockObject)
                {
                    System.Net.WebRequest request = CreateRequest(string.Format(@"session_importvideo?id={0}&videoId={1}&time={2}", id, videoId, timeStamp), @"POST");
                    if (request != null)
                    {
                        // Post for empty data
                        request.ContentLength = 0;
                        using (System.Net.WebResponse responce = request.GetResponse())
                        {
                            long responseLength = responce.ContentLength;
                        }
                    }
                    else
                        return false;

                }

            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts a keepalive POST without waiting for it; the response is handled on a thread pool
        /// thread by FinishWebRequest.
        /// </summary>
        public static void KeepAlive()
        {
            Log("KeepAlive - ENTER");

            try
            {
                System.Net.WebRequest request = CreateRequest(@"keepalive", @"POST");
                if (request != null)
                {
                    // Set before BeginGetResponse so IsBusyWakingUp is already true if the
                    // callback runs at once.
                    busyWakingUp = true;

                    // Post for empty data
                    request.ContentLength = 0;

                    // Asyncrounous get response, synchronious calls blocks gui
                    request.BeginGetResponse(new AsyncCallback(FinishWebRequest), request);
                }
            }
            catch (System.Exception ex)
            {
                busyWakingUp = false;

                Log("KeepAlive - Error occurred: " + ex.Message);
            }
                      

        }

        /// <summary>
        /// Clears the busy flag before ending the request, so it is cleared on failure too; only a
        /// successful response sets awoken.
        /// </summary>
        private static void FinishWebRequest(IAsyncResult result)
        {
            try
            {
                busyWakingUp = false;
                System.Net.WebRequest request = result.AsyncState as System.Net.WebRequest;
                // EndGetResponse throws a WebException for an error status or a failed connection,
                // which is logged as a failed keepalive.
                using (System.Net.WebResponse response = request.EndGetResponse(result))
                {
                    long lenght = response.ContentLength;

                    Log("KeepAlive - SUCCESS");
                    awoken = true;
                }
            }
            catch(System.Net.WebException ex)
            {
                LogWebException(ex);
                Log("KeepAlive - FAILED");
            }
            catch (System.Exception ex)
            {
                Log("KeepAlive - Error occurred: " + ex.Message);
            }
        }


        /// <summary>
        /// Returns a GUID that identifies this machine or user to the server, creating and storing
        /// one the first time. It tries the machine hive first; if writing there throws, for
        /// example without the rights, it reads or creates the value in the current user's hive.
        /// </summary>
        private static System.Guid GetCallerId()
        {
            Guid callerId;
            try
            {
                string key = @"HKEY_LOCAL_MACHINE\Software\Zalrevel Medical\SimView";
                string value = "SimViewCallerId";
                string stringValue = Microsoft.Win32.Registry.GetValue(key, value, null) as string;
                if (stringValue == null || !Guid.TryParse(stringValue, out callerId))
                {
                    try
                    {
                        callerId = Guid.NewGuid();
                        Microsoft.Win32.Registry.SetValue(key, value, callerId.ToString());
                    }
                    catch (Exception)
                    {
                        key = @"HKEY_CURRENT_USER\Software\Zalrevel Medical\SimView";
                        stringValue = Microsoft.Win32.Registry.GetValue(key, value, null) as string;
                        // A valid GUID already in the user hive replaces the new one created
                        // before the failed machine write.
                        if (stringValue == null || !Guid.TryParse(stringValue, out callerId))
                        {
                            callerId = Guid.NewGuid();
                            Microsoft.Win32.Registry.SetValue(key, value, callerId.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log("GetCallerId failed: " + e);
                // When the registry cannot be used at all, a fresh GUID is returned each call and
                // nothing is stored.
                callerId = Guid.NewGuid();
            }

            return callerId;
        }
        /// <summary>
        /// Held only within Log, which opens and closes the writer for each message.
        /// </summary>
        private static TextWriter logWriter = null;
    }
}
