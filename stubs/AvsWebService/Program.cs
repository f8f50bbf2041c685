// Stand-in for the AVS video server's web service (http://<host>/avsWebService/...) and its
// /Simulation/Details/<id> page, which cannot be had here. It answers what AVS2.Client sends,
// listening on 127.0.0.1 at the port given first on the command line; sessions are kept in memory
// and uploaded files are saved in the folder given second, one subfolder per session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace AvsWebService
{
    class Session
    {
        public List<string> Files = new List<string>();
        public List<string> RecordingCommands = new List<string>();
        public List<string> ImportedVideos = new List<string>();
        public bool Closed;
    }

    static class Program
    {
        static Dictionary<Guid, Session> sessions = new Dictionary<Guid, Session>();
        static string fileFolder;

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: AvsWebService.exe <port> <file folder>");
                return;
            }
            fileFolder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(fileFolder);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", int.Parse(args[0])));
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}/, files in {1}", args[0], fileFolder);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status;
                try
                {
                    status = Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    status = Answer(context.Response, 400, "text/plain", ex.Message);
                }
                Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, context.Request.Url.PathAndQuery, status);
                context.Response.Close();
            }
        }

        static int Answer(HttpListenerResponse response, int status, string contentType, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            return status;
        }

        static int Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            const string service = "/avsWebService/";
            const string details = "/Simulation/Details/";

            if (path == "" && request.HttpMethod == "GET")
            {
                return Answer(response, 200, "text/html", "<html><body><h1>AVS web service stand-in</h1><p>The server runs.</p></body></html>");
            }
            if (path.StartsWith(details) && request.HttpMethod == "GET")
            {
                Guid id;
                Session session;
                if (!Guid.TryParse(path.Substring(details.Length), out id) || !sessions.TryGetValue(id, out session))
                {
                    return Answer(response, 404, "text/plain", "Unknown session");
                }
                return Answer(response, 200, "text/html", DetailsPage(id, session));
            }
            if (!path.StartsWith(service))
            {
                return Answer(response, 404, "text/plain", "Not found");
            }

            string call = path.Substring(service.Length);
            if (call == "session_create" && request.HttpMethod == "POST")
            {
                Guid id = Guid.NewGuid();
                sessions[id] = new Session();
                return Answer(response, 200, "application/json", "\"" + id + "\"");
            }
            if (call == "keepalive" && request.HttpMethod == "POST")
            {
                return Answer(response, 200, "application/json", "true");
            }

            Guid sessionId;
            Session target;
            if (!Guid.TryParse(request.QueryString["id"] ?? "", out sessionId) || !sessions.TryGetValue(sessionId, out target))
            {
                return Answer(response, 404, "text/plain", "Unknown session");
            }

            if (call == "session_close" && request.HttpMethod == "POST")
            {
                target.Closed = true;
            }
            else if (call == "session_record" && request.HttpMethod == "POST")
            {
                string command = request.QueryString["command"];
                if (command != "start" && command != "stop")
                {
                    return Answer(response, 400, "text/plain", "Unknown command");
                }
                target.RecordingCommands.Add(command);
            }
            else if (call == "session_add_file" && request.HttpMethod == "PUT")
            {
                string fileName = Path.GetFileName(request.QueryString["file_name"] ?? "");
                if (fileName == "")
                {
                    return Answer(response, 400, "text/plain", "No file name");
                }
                string folder = Path.Combine(fileFolder, sessionId.ToString());
                Directory.CreateDirectory(folder);
                using (FileStream file = File.Create(Path.Combine(folder, fileName)))
                {
                    request.InputStream.CopyTo(file);
                }
                target.Files.Remove(fileName);
                target.Files.Add(fileName);
            }
            else if (call == "session_importvideo" && request.HttpMethod == "POST")
            {
                Guid videoId;
                int time;
                if (!Guid.TryParse(request.QueryString["videoId"] ?? "", out videoId) || !int.TryParse(request.QueryString["time"], out time))
                {
                    return Answer(response, 400, "text/plain", "Bad video session or time");
                }
                target.ImportedVideos.Add(videoId + " at " + time);
            }
            else
            {
                return Answer(response, 404, "text/plain", "Not found");
            }
            return Answer(response, 200, "application/json", "true");
        }

        static string DetailsPage(Guid id, Session session)
        {
            string folder = Path.Combine(fileFolder, id.ToString());
            StringBuilder page = new StringBuilder();
            page.AppendFormat("<html><body><h1>Session {0}</h1>\n<p>Closed: {1}</p>\n<h2>Files</h2><ul>\n", id, session.Closed ? "yes" : "no");
            foreach (string file in session.Files)
            {
                page.AppendFormat("<li>{0} ({1} bytes)</li>\n", HttpUtility.HtmlEncode(file), new FileInfo(Path.Combine(folder, file)).Length);
            }
            page.Append("</ul><h2>Recording commands</h2><ol>\n");
            foreach (string command in session.RecordingCommands)
            {
                page.AppendFormat("<li>{0}</li>\n", command);
            }
            page.Append("</ol><h2>Imported video sessions</h2><ul>\n");
            foreach (string video in session.ImportedVideos)
            {
                page.AppendFormat("<li>{0} seconds</li>\n", video);
            }
            page.Append("</ul></body></html>\n");
            return page.ToString();
        }
    }
}
