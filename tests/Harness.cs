using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Fenrivia.SmartDownloader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenrivia.SmartDownloader.Tests
{
    /// <summary>
    /// One test's world: a content folder served by the server stand-in on a free loopback port, a
    /// download folder, and a config pointed at that server. The host's part is the frame loop.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public const string Appkey = "app";
        public const string Service = "svc";
        public const string Project = "Game";

        private readonly string root = Path.Combine(Path.GetTempPath(), "smartdl-test-" + Guid.NewGuid().ToString("N"));

        public string Content => Path.Combine(root, "content");
        public string ProjectFolder => Path.Combine(Content, Appkey, Service, Project);
        public string DownPath => Path.Combine(root, "down");
        public string LogFile => Path.Combine(root, "log.jsonl");
        public string LocalProject => Path.Combine(DownPath, Project);
        public SmartDlServer.SmartDlServer Server { get; }
        public DownloadConfig Config { get; }

        public Harness()
        {
            Publish("top.txt", "top file");
            Publish("data/a.bin", "first file under data");
            Publish("data/sub/b.bin", "second file, one folder deeper");
            Server = new SmartDlServer.SmartDlServer(FreePort(), Content, LogFile);
            Server.Start();
            Config = new DownloadConfig { ApiServerUrl = Server.Url, LogNCrashUrl = Server.Url, RetryDownloadCountPerFile = 1 };
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Writes a file into the published project and moves its write time on, so the publish date changes.</summary>
        public void Publish(string path, string text)
        {
            var file = Path.Combine(ProjectFolder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddSeconds(published++));
        }

        private static int published;

        /// <summary>Deletes a published file but keeps the publish date, as when the content network loses a file.</summary>
        public void Unpublish(string path)
        {
            var file = Path.Combine(ProjectFolder, path);
            var folder = Path.GetDirectoryName(file);
            var time = Directory.GetLastWriteTimeUtc(folder);
            File.Delete(file);
            Directory.SetLastWriteTimeUtc(folder, time);
        }

        public string Local(string path) => File.ReadAllText(Path.Combine(LocalProject, path));

        public DownloadResult StartDownload(DownloadConfig config = null, string appkey = Appkey)
        {
            return Run(done => SmartDl.StartDownload(appkey, Service, DownPath, config ?? Config, done));
        }

        /// <summary>Runs frames until the callback comes, as the game does.</summary>
        public static DownloadResult Run(Action<SmartDl.OnComplete> start, Action eachFrame = null)
        {
            DownloadResult result = null;
            start(r => result = r);
            var clock = Stopwatch.StartNew();
            while (result == null)
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "no result within a minute");
                EngineLoop.RunFrame();
                eachFrame?.Invoke();
                Thread.Sleep(2);
            }

            return result;
        }

        /// <summary>A run that a failed test left open is stopped, so the next test starts clean.</summary>
        public void Dispose()
        {
            if (Services.SmartDlService.Instance.IsDownloadingState)
            {
                SmartDl.StopDownload();
            }

            Server.Dispose();
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
