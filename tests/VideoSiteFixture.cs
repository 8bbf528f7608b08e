/*
 * The fixture runs ffmpeg once to make cat01.mp4 in a new temp folder and copies that file for
 * every other video. It writes catalogue.json, starts Site on a free loopback port and points
 * ProviderSearchFactory.SiteUrl at it. xUnit builds one instance per test class that asks for it,
 * so the tests in a class share the site and Dispose stops it and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Telvoro.TubeBox.Search.Factories;
using VideoSite;

namespace Telvoro.TubeBox.Tests
{
    /// <summary>
    /// The video site stand-in on a free 127.0.0.1 port over a temp folder of 1 s media files that
    /// ffmpeg makes: cat01..cat25 ("Cat video n", every fifth HD), dog01, dog02 (3D), and bird.mp4,
    /// which the catalogue doesn't list. Each file is &lt;id&gt;.mp4. Points ProviderSearchFactory.SiteUrl at it.
    /// </summary>
    public class VideoSiteFixture : IDisposable
    {
        private readonly Site _site;
        private readonly List<string> _ids = new List<string>();

        public VideoSiteFixture()
        {
            MediaFolder = Path.Combine(Path.GetTempPath(), "videosite-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(MediaFolder);
            string first = Path.Combine(MediaFolder, "cat01.mp4");
            // Needs ffmpeg on the PATH: a 160x120 test pattern at 10 fps with a sine tone, cut to
            // 1 s by -shortest.
            var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg",
                "-v error -f lavfi -i testsrc=duration=1:size=160x120:rate=10 -f lavfi -i sine=duration=1 -shortest \"" + first + "\"")
                { UseShellExecute = false });
            ffmpeg.WaitForExit();
            // A failed encode stops the fixture, so every test in the class fails at setup.
            if (ffmpeg.ExitCode != 0)
            {
                throw new InvalidOperationException("ffmpeg failed: " + ffmpeg.ExitCode);
            }

            var catalogue = new List<Video>();
            for (int i = 1; i <= 25; i++)
            {
                // The "00" format gives two-digit ids, cat01..cat25; i % 5 == 0 marks cat05,
                // cat10, cat15, cat20 and cat25 as HD.
                catalogue.Add(new Video { Id = "cat" + i.ToString("00"), Title = "Cat video " + i, Description = "A cat playing, part " + i, HD = i % 5 == 0 });
            }
            catalogue.Add(new Video { Id = "dog01", Title = "Dog video", Description = "A dog running" });
            catalogue.Add(new Video { Id = "dog02", Title = "Dog video 3D", Description = "A dog jumping", HD = true, Is3D = true });
            foreach (Video video in catalogue)
            {
                video.File = video.Id + ".mp4";
                // cat01 already exists, and File.Copy throws if the target exists.
                if (video.Id != "cat01")
                {
                    File.Copy(first, Path.Combine(MediaFolder, video.File));
                }
            }
            File.WriteAllText(Path.Combine(MediaFolder, "catalogue.json"), JsonConvert.SerializeObject(catalogue));
            // Copied after the catalogue is written, so bird is served but never listed.
            File.Copy(first, Path.Combine(MediaFolder, "bird.mp4"));
            // Ids order: cat01..cat25, dog01, dog02, bird, so the first 20 are cat01..cat20.
            _ids.AddRange(catalogue.Select(video => video.Id));
            _ids.Add("bird");

            // Port 0 lets the system choose a free port; the listener is stopped so Site can bind
            // that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _site = new Site(port, MediaFolder);
            _site.Start();
            Url = "http://127.0.0.1:" + port + "/";
            // Search boards built after this point use the local site.
            ProviderSearchFactory.SiteUrl = Url;
        }

        /// <summary>
        /// The site's base address, ending in "/".
        /// </summary>
        public string Url { get; private set; }

        public string MediaFolder { get; private set; }

        public IList<string> Ids
        {
            get { return _ids; }
        }

        public string WatchUrl(string id)
        {
            return Url + "watch?v=" + id;
        }

        public void Dispose()
        {
            // The site is disposed before its folder is deleted.
            _site.Dispose();
            Directory.Delete(MediaFolder, true);
        }
    }
}
