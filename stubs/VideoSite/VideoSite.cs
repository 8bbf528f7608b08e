// Stand-in for the video site that the program searches and downloads from (the provider
// "YouTube" in Telvoro.TubeBox/src/Search talks to it), which can't be reached here.
// A small HTTP server on 127.0.0.1 over a folder of media files:
//   GET /search?q=words&page=1&hd=true&3d=true  JSON array of the videos whose title or description
//                                               holds every word, 20 a page, HD/3D filters
//   GET /videos/<id>                            JSON of one video (404 when unknown)
//   GET /media/<id>                             the media file
//   GET /embed/<id>, /watch?v=<id>              an HTML page playing it
// The folder's catalogue.json lists [{"id","file","title","description","hd","3d"}]; a media file
// it doesn't list is served with its file name as title and, without extension, as id.
// Start: mono VideoSite.exe <port> <mediaFolder>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace VideoSite
{
    public class Video
    {
        [JsonProperty("id")] public string Id;
        [JsonProperty("file")] public string File;
        [JsonProperty("title")] public string Title;
        [JsonProperty("description")] public string Description;
        [JsonProperty("hd")] public bool HD;
        [JsonProperty("3d")] public bool Is3D;
    }

    /// <summary>
    /// The site: serves the media folder on http://127.0.0.1:port/ until disposed.
    /// </summary>
    public class Site : IDisposable
    {
        private const int PageSize = 20;
        private const string CatalogueFile = "catalogue.json";
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _mediaFolder;

        public Site(int port, string mediaFolder)
        {
            _mediaFolder = mediaFolder;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: VideoSite.exe <port> <mediaFolder>");
                Environment.Exit(2);
            }
            new Site(int.Parse(args[0]), args[1]).Start();
            Console.WriteLine("Video site on http://127.0.0.1:" + args[0] + "/ serving " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }
                ThreadPool.QueueUserWorkItem(state => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                if (path[0] == "watch" && path.Length == 1)
                {
                    path = new[] { "embed", context.Request.QueryString["v"] };
                }
                Video video = path.Length == 2 ? Catalogue().FirstOrDefault(v => v.Id == path[1]) : null;
                if (path[0] == "search" && path.Length == 1)
                {
                    Send(response, "application/json", JsonConvert.SerializeObject(Search(context.Request.QueryString)));
                }
                else if (video == null)
                {
                    response.StatusCode = 404;
                }
                else if (path[0] == "videos")
                {
                    Send(response, "application/json", JsonConvert.SerializeObject(video));
                }
                else if (path[0] == "embed")
                {
                    Send(response, "text/html", "<!DOCTYPE html><html><head><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"><title>" + WebUtility.HtmlEncode(video.Title) +
                        "</title></head><body style=\"margin:0\"><video src=\"/media/" + Uri.EscapeDataString(video.Id) +
                        "\" controls autoplay width=\"100%\"></video></body></html>");
                }
                else if (path[0] == "media")
                {
                    using (FileStream file = System.IO.File.OpenRead(Path.Combine(_mediaFolder, video.File)))
                    {
                        response.ContentType = "video/" + Path.GetExtension(video.File).TrimStart('.');
                        response.ContentLength64 = file.Length;
                        file.CopyTo(response.OutputStream);
                    }
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                // the client went away, or the folder changed under the request
                Console.Error.WriteLine(e.Message);
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// The requested page of the videos holding every word of q (case-insensitive) in their
        /// title or description, after the hd and 3d filters.
        /// </summary>
        private IEnumerable<Video> Search(NameValueCollection query)
        {
            string[] words = (query["q"] ?? "").ToLowerInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int page = Math.Max(1, int.Parse(query["page"] ?? "1"));
            return Catalogue()
                .Where(v => words.All(w => (v.Title + " " + v.Description).ToLowerInvariant().Contains(w)))
                .Where(v => query["hd"] != "true" || v.HD)
                .Where(v => query["3d"] != "true" || v.Is3D)
                .Skip((page - 1) * PageSize)
                .Take(PageSize);
        }

        /// <summary>
        /// Read on each request, so files added to the folder show up at once.
        /// </summary>
        private List<Video> Catalogue()
        {
            string catalogue = Path.Combine(_mediaFolder, CatalogueFile);
            List<Video> videos = System.IO.File.Exists(catalogue)
                ? JsonConvert.DeserializeObject<List<Video>>(System.IO.File.ReadAllText(catalogue, Encoding.UTF8))
                : new List<Video>();
            videos = videos.Where(v => System.IO.File.Exists(Path.Combine(_mediaFolder, v.File))).ToList();
            foreach (string file in Directory.GetFiles(_mediaFolder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (file != CatalogueFile && !videos.Any(v => v.File == file))
                {
                    videos.Add(new Video { Id = Path.GetFileNameWithoutExtension(file), File = file, Title = file });
                }
            }
            return videos;
        }

        private static void Send(HttpListenerResponse response, string contentType, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            response.ContentType = contentType + "; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
