/*
 * Goes once through the AVS2.Client, AVS2.Debrief and AVSLegacyLibrary calls in the order a legacy
 * recording uses them, against the target address from the legacy settings, and prints what each
 * call returns. The session string from Connect is passed to every later call, so Connect has to
 * succeed first.
 */
using System;
using System.IO;
using System.Threading;

namespace LegacyExample
{
    /// <summary>
    /// Records one session on the legacy settings' target address with the two libraries and
    /// uploads the files of the folder given as the argument.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Without an argument the files of the current folder are uploaded.
            string folder = args.Length > 0 ? args[0] : ".";
            string target = AVSLegacyLibrary.AVSLegacyLibrary.GetTargetAddress();
            Console.WriteLine("Target address: " + target);

            // If Connect fails, the run shows the library's connection error and ends before any
            // session call.
            if (!AVS2.Client.Connect(target, false))
            {
                Console.WriteLine("Connect: False");
                AVSLegacyLibrary.AVSLegacyLibrary.DisplayConnectionError();
                return;
            }
            string session = AVS2.Client.SessionIDAsString();
            Console.WriteLine("Connect: True, session " + session);

            Console.WriteLine("StartRecording: " + AVS2.Client.StartRecording(session));
            Console.WriteLine("PauseRecording: " + AVS2.Client.PauseRecording(session));
            Console.WriteLine("ResumeRecording: " + AVS2.Client.ResumeRecording(session));
            Console.WriteLine("StopRecording: " + AVS2.Client.StopRecording(session));

            // KeepAlive does not wait for the answer, so the loop polls HasAwoken every 100 ms,
            // with no limit on how long it waits.
            AVS2.Client.KeepAlive();
            while (!AVS2.Client.HasAwoken)
            {
                Thread.Sleep(100);
            }
            Console.WriteLine("KeepAlive: HasAwoken " + AVS2.Client.HasAwoken);

            Console.WriteLine("AddFiles: " + AVS2.Client.AddFiles(session, folder));
            // Directory.GetFiles lists only the folder's top level, and only the first of those
            // files is added a second time, under "copy of " and its name.
            string[] files = Directory.GetFiles(folder);
            if (files.Length > 0)
            {
                Console.WriteLine("AddFile: " + AVS2.Client.AddFile(session, files[0], "copy of " + Path.GetFileName(files[0])));
            }
            // A new random GUID stands for the video session, with 42 as its time.
            Console.WriteLine("ImportVideoSession: " + AVS2.Client.ImportVideoSession(session, Guid.NewGuid().ToString(), 42));

            AVSLegacyLibrary.AVSLegacyLibrary.UploadTemporarySimulationActivity(session);
            Console.WriteLine("UploadTemporarySimulationActivity: done");
            Console.WriteLine("AdjustPreparedInfoVideo: " + AVSLegacyLibrary.AVSLegacyLibrary.AdjustPreparedInfoVideo("127.0.0.1", "preparedInfoVideo.264", target, session));

            AVS2.Debrief.startDebriefApp(session, target);
            // The printed URL is put together here from the target and the session, not returned
            // by startDebriefApp.
            Console.WriteLine("startDebriefApp: http://" + target + "/Simulation/Details/" + session);
            Console.WriteLine("tryUpdateSimViewerURL: " + AVS2.Debrief.tryUpdateSimViewerURL(session) + " " + AVS2.Debrief.SimViewerURL);

            Console.WriteLine("SessionClose: " + AVS2.Client.SessionClose(session));
            Console.WriteLine("Disconnect: " + AVS2.Client.Disconnect(session));

            // The full path loses a trailing '/', so "data/" becomes, for example, "/home/u/data".
            Console.WriteLine("MakeSessionFile: " + AVS2.Client.MakeSessionFile(session, Path.GetFullPath(folder).TrimEnd('/'), false));
        }
    }
}
