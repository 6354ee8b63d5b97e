// Starts the server stand-in (see SmartDlServer.cs) until it is stopped:
//   SmartDlServer --port 5080 --content DIR --log FILE [--cdn URL] [--sub-cdn URL]
using System;
using System.Linq;
using System.Threading;

namespace SmartDlServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();

            var server = new SmartDlServer(int.Parse(Option("--port") ?? "5080"), Option("--content") ?? "content", Option("--log") ?? "smartdl-log.jsonl");
            server.CdnUrl = Option("--cdn") ?? server.CdnUrl;
            server.SubCdnUrl = Option("--sub-cdn") ?? server.SubCdnUrl;
            server.Start();
            Console.WriteLine($"Serving on {server.Url}; content addresses {server.CdnUrl} and {server.SubCdnUrl}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
