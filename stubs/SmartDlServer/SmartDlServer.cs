// Stand-in for the servers the library talks to, which can't be had here: the service-info API,
// the content network (a main and a sub address) and the log collector. It serves a content folder
// laid out as {content}/{appkey}/{serviceName}/{projectName}/..., on 127.0.0.1 only; every answer
// is made from that folder as it is at the time of the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace SmartDlServer
{
    public sealed class SmartDlServer : IDisposable
    {
        private const int APPKEY_VERIFY_FAILURE = 700;
        private const int NOT_EXIST_SERVICE = 701;

        private readonly HttpListener listener = new HttpListener();
        private readonly string content;
        private readonly string logFile;
        private readonly object logLock = new object();

        public string Url { get; }

        /// <summary>Base of the main content address that the API answers; {appkey}/{serviceName} follow it.</summary>
        public string CdnUrl { get; set; }

        public string SubCdnUrl { get; set; }

        public SmartDlServer(int port, string content, string logFile)
        {
            this.content = Path.GetFullPath(content);
            this.logFile = logFile;
            Url = $"http://127.0.0.1:{port}";
            CdnUrl = Url + "/cdn";
            SubCdnUrl = Url + "/sub-cdn";
            listener.Prefixes.Add(Url + "/");
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }

                    _ = Task.Run(() => Answer(context));
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                if (context.Request.HttpMethod == "POST" && string.Join("/", path) == "v2/log")
                {
                    CollectLog(context.Request);
                }
                else if (path.Length == 8 && path[0] == "smartdl" && path[1] == "v1.5" && path[2] == "appkeys" &&
                         path[4] == "services" && path[6] == "service-info" && path[7] == "v2.0")
                {
                    Write(response, 200, ServiceInfo(path[3], path[5]));
                }
                else if (path.Length >= 4 && (path[0] == "cdn" || path[0] == "sub-cdn"))
                {
                    ServeContent(response, Path.Combine(content, path[1], path[2]), path.Skip(3).ToArray());
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Write(response, 500, Encoding.UTF8.GetBytes(e.Message));
            }

            response.Close();
        }

        private byte[] ServiceInfo(string appkey, string serviceName)
        {
            object header(bool isSuccessful, int resultCode, string resultMessage) =>
                new { isSuccessful, resultCode, resultMessage };
            if (!Directory.Exists(Path.Combine(content, appkey)))
            {
                return JsonSerializer.SerializeToUtf8Bytes(new { header = header(false, APPKEY_VERIFY_FAILURE, $"Unknown appkey: {appkey}") });
            }

            if (!Directory.Exists(Path.Combine(content, appkey, serviceName)))
            {
                return JsonSerializer.SerializeToUtf8Bytes(new { header = header(false, NOT_EXIST_SERVICE, $"Unknown service: {serviceName}") });
            }

            return JsonSerializer.SerializeToUtf8Bytes(new
            {
                header = header(true, 0, "Success"),
                cdnUrl = $"{CdnUrl}/{appkey}/{serviceName}",
                subCdnUrl = $"{SubCdnUrl}/{appkey}/{serviceName}",
                relationKey = $"{appkey}.{serviceName}",
            });
        }

        private static void ServeContent(HttpListenerResponse response, string serviceFolder, string[] path)
        {
            if (path.Length == 1 && path[0] == "metafile.json" && Directory.Exists(serviceFolder))
            {
                Write(response, 200, Metafile(serviceFolder));
                return;
            }

            var file = Path.Combine(new[] { serviceFolder }.Concat(path).ToArray());
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }

            Write(response, 200, File.ReadAllBytes(file));
        }

        /// <summary>The published metafile of the service's one project folder.</summary>
        private static byte[] Metafile(string serviceFolder)
        {
            var project = new DirectoryInfo(Directory.GetDirectories(serviceFolder).OrderBy(d => d, StringComparer.Ordinal).First());
            var files = project.GetFiles("*", SearchOption.AllDirectories).OrderBy(f => f.FullName, StringComparer.Ordinal).ToList();
            var folders = project.GetDirectories("*", SearchOption.AllDirectories).Append(project);
            var newest = files.Select(f => f.LastWriteTimeUtc).Concat(folders.Select(d => d.LastWriteTimeUtc)).Max();

            var install = files
                .GroupBy(f => "/" + Path.GetRelativePath(project.FullName, f.DirectoryName).Replace('\\', '/').TrimStart('.', '/'))
                .Select(group => new
                {
                    rootpath = group.Key,
                    fileInfo = group.Select(f =>
                    {
                        var bytes = File.ReadAllBytes(f.FullName);
                        return new
                        {
                            filename = f.Name,
                            filesize = bytes.Length,
                            filecompsize = bytes.Length,
                            fileversion = f.LastWriteTimeUtc.ToString("yyyyMMddHHmmssfff"),
                            filechecksum = unchecked((int)Crc32.HashToUInt32(bytes)),
                        };
                    }),
                });

            return JsonSerializer.SerializeToUtf8Bytes(new
            {
                projectName = project.Name,
                pubdate = newest.ToString("yyyyMMddHHmmssfffffff"),
                checksum_algorithm = "crc32",
                install,
            });
        }

        /// <summary>Appends the posted log object or array to the log file, one post a line.</summary>
        private void CollectLog(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            var body = reader.ReadToEnd().Replace('\n', ' ');
            lock (logLock)
            {
                File.AppendAllText(logFile, body + Environment.NewLine);
            }
        }

        private static void Write(HttpListenerResponse response, int statusCode, byte[] body)
        {
            response.StatusCode = statusCode;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
