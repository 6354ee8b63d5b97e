/*
 * Checks the pieces the download jobs rest on, one per test: connect and read timeouts, the resend
 * rule of a timed request, zip extraction by two libraries, content address failover, the path
 * filter, the injector, API messages, metafile parsing and native device information. FakeClock
 * lets the timing tests set the time by hand, and Timeouts fixes the windows at 10 seconds to
 * connect and 3 to read. Injector.Instance is one shared object, so registrations made here stay
 * for later tests.
 */
using System;
using System.IO;
using System.Text;
using Fenrivia.SmartDownloader.Constant;
using Fenrivia.SmartDownloader.DeviceInfo;
using Fenrivia.SmartDownloader.DeviceInfo.Native;
using Fenrivia.SmartDownloader.Injection;
using Fenrivia.SmartDownloader.Metafile;
using Fenrivia.SmartDownloader.Models.Network;
using Fenrivia.SmartDownloader.Network;
using Fenrivia.SmartDownloader.Util;
using Xunit;

namespace Fenrivia.SmartDownloader.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RuleTests
    {
        private class FakeClock : IClock
        {
            public float CurrentTime { get; set; }
        }

        private class Timeouts : IPlatformTimeout
        {
            public TimeSpan ConnectTimeout => TimeSpan.FromSeconds(10);
            public TimeSpan ReadTimeout => TimeSpan.FromSeconds(3);
        }

        [Fact]
        public void NetworkTimeout_ConnectThenReadAndPause()
        {
            // Moving the clock before Start does not expire anything; the timeout only runs once
            // started.
            var clock = new FakeClock { CurrentTime = 100 };
            var timeout = new NetworkTimeout(clock, new Timeouts());
            clock.CurrentTime = 1000;
            Assert.False(timeout.IsExpired);

            timeout.Start();
            // Started at 1000, the clock at 1010.5 is 10.5 seconds in, past the 10-second connect
            // window, so it expires as CONNECT.
            clock.CurrentTime = 1010.5f;
            Assert.True(timeout.IsExpired);
            Assert.Equal(TimeoutType.CONNECT, timeout.TimeoutType);
            Assert.False(timeout.Invalidate());

            // Restarted at 1010.5 and connected at 1019, 8.5 seconds in, so OnConnect switches to
            // the 3-second read window; 1021 is only 2 seconds past the connect.
            timeout.Start();
            clock.CurrentTime = 1019;
            timeout.OnConnect();
            Assert.Equal(TimeoutType.READ, timeout.TimeoutType);
            clock.CurrentTime = 1021;
            Assert.False(timeout.IsExpired);

            // Paused time does not count, and the read window is measured from Resume at 1100:
            // 1102 is 2 seconds in, 1103.5 is 3.5 and past the limit.
            timeout.Pause();
            clock.CurrentTime = 1100;
            Assert.False(timeout.IsExpired);
            timeout.Resume();
            clock.CurrentTime = 1102;
            Assert.False(timeout.IsExpired);
            clock.CurrentTime = 1103.5f;
            Assert.True(timeout.IsExpired);
        }

        /// <summary>A request whose received bytes and cut connection the test sets; a send starts it empty.</summary>
        private class CutRequest : TimeoutRequestBase
        {
            public long Bytes;
            public bool Cut;

            public CutRequest() : base(new DownloadUrl(new CdnUrl("http://main", "http://sub"), "Game", "/", "x.bin"), new Timeouts(), 1)
            {
            }

            public override void Dispose()
            {
            }

            public override int StatusCode => 200;
            public override float Progress => 0.5f;
            public override long DownloadedBytes => Bytes;
            public override string Path => "no-such-file";
            /// <summary>
            /// A done request is never successful here, so setting Cut looks like a dropped
            /// connection rather than a finished file.
            /// </summary>
            protected override bool IsSuccessDownload => false;
            protected override bool IsDoneDownload => Cut;
            protected override string ErrorDownload => "connection cut";
            protected override ResultCode? ErrorCodeWhenDownload { get; set; }

            protected override bool SendRequest(string url)
            {
                // Resetting on send makes each new attempt start from zero bytes and an open
                // connection.
                Bytes = 0;
                Cut = false;
                return true;
            }
        }

        [Fact]
        public void TimeoutRequest_AResentAttemptConnectsAndReadsAfresh()
        {
            var clock = new FakeClock();
            // Registered in the shared injector before the request is built, so the request's
            // timing follows this clock.
            Injector.Instance.RegisterInstance<IClock>(clock);
            var request = new CutRequest();
            Assert.True(request.Send());
            clock.CurrentTime = 1;
            request.Bytes = 5000;
            Assert.Equal(DownloadUpdateResultCode.DOWNLOADING_AND_RECEIVED, request.Update().Code);
            request.Cut = true;
            Assert.Equal(DownloadUpdateResultCode.DOWNLOADING_AND_RESEND, request.Update().Code);

            // After the resend the byte count starts again from 0, so 100, 200 and onward count as
            // received even though the first attempt had reached 5000; each one-second step brings
            // bytes within the 3-second read window, so no update over these 18 seconds times out.
            for (clock.CurrentTime = 2; clock.CurrentTime < 20; clock.CurrentTime++)
            {
                request.Bytes += 100;
                Assert.Equal(DownloadUpdateResultCode.DOWNLOADING_AND_RECEIVED, request.Update().Code);
            }
        }

        [Fact]
        public void ZipFile_ExtractsEveryEntryIntoItsFolder()
        {
            // Built with leaveOpen set, so the stream still holds the finished archive after the
            // ZipArchive is disposed and writes its central directory.
            var archive = new MemoryStream();
            using (var zip = new System.IO.Compression.ZipArchive(archive, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                foreach (var name in new[] { "a.txt", "sub/b.txt" })
                {
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write("text of " + name);
                }
            }

            var target = Path.Combine(Path.GetTempPath(), "smartdl-unzip-" + Guid.NewGuid().ToString("N"));
            // Both zip readers take the same bytes, each extracting into its own folder, so one
            // check below covers both, nested sub/b.txt included.
            using (var zip = ThirdParty.Compress.Zip.ZipFile.Read(archive.ToArray()))
            {
                zip.ExtractToDirectory(Path.Combine(target, "third-party"));
            }

            using (var zip = Compress.Zip.ZipFile.Read(archive.ToArray()))
            {
                zip.ExtractToDirectory(Path.Combine(target, "compress"));
            }

            foreach (var folder in new[] { "third-party", "compress" })
            {
                Assert.Equal("text of a.txt", File.ReadAllText(Path.Combine(target, folder, "a.txt")));
                Assert.Equal("text of sub/b.txt", File.ReadAllText(Path.Combine(target, folder, "sub/b.txt")));
            }

            Directory.Delete(target, true);
        }

        [Fact]
        public void CdnUrl_FailsOverBetweenMainAndSub()
        {
            // FailOver swaps between main and sub each time; with no sub address it stays on main.
            var cdn = new CdnUrl("http://main", "http://sub");
            cdn.FailOver();
            Assert.Equal("http://sub", cdn.ToUrl());
            cdn.FailOver();
            Assert.Equal("http://main", cdn.ToUrl());

            var lone = new CdnUrl("http://main", null);
            lone.FailOver();
            Assert.Equal("http://main", lone.ToUrl());

            // A DownloadUrl fails over on its own: it moves to sub while the shared CdnUrl stays
            // on main, and its path is joined with slashes, the space escaped as %20.
            var file = new DownloadUrl(cdn, "Game", "/a b", "x.bin");
            file.FailOver();
            Assert.Equal("http://sub/Game/a%20b/x.bin", file.ToUrl());
            Assert.Equal("http://main", cdn.ToUrl());
        }

        [Fact]
        public void DownloadConfig_IsDownloadFile_MatchesAPathAndWhatLiesBelow()
        {
            var config = new DownloadConfig();
            // With no specify path every file matches, and adding "/" marks the whole project as
            // selected.
            Assert.True(config.IsDownloadFile("/any", "x.bin"));
            config.AddSpecifyPath("/");
            Assert.True(config.IsAllDownload);

            // "Data\" matches "/data/deeper", so case and backslashes do not matter; a folder
            // covers what lies below it but not a sibling sharing its prefix, so /database misses.
            config.AddSpecifyPath("Data\\");
            config.AddSpecifyPath("/top/x.bin");
            config.AddSpecifyPath("/top.txt");
            // Stays true until the named files have been matched by IsDownloadFile; after
            // /top/x.bin and /top.txt it turns false.
            Assert.True(config.IsSpecifyFileNotFound);
            Assert.False(config.IsDownloadFile("/database", "x.bin"));
            Assert.True(config.IsDownloadFile("/data/deeper", "x.bin"));
            Assert.True(config.IsDownloadFile("/top", "x.bin"));
            Assert.False(config.IsDownloadFile("/top", "x.bin2"));
            Assert.True(config.IsDownloadFile("/", "top.txt"));
            Assert.False(config.IsSpecifyFileNotFound);
        }

        private class Leaf
        {
        }

        private class Node
        {
            public Leaf Leaf { get; }

            [AutoWired]
            private Node(Leaf leaf)
            {
                Leaf = leaf;
            }
        }

        private class Unregistered
        {
        }

        private class Orphan
        {
            [AutoWired]
            private Orphan(Unregistered unregistered)
            {
            }
        }

        [Fact]
        public void Injector_SingletonsPrecedenceAndMissingRegistrations()
        {
            var injector = Injector.Instance;
            injector.RegisterType<Leaf>(ResolveType.SINGLETON);
            injector.RegisterType<Node>(ResolveType.ALWAYS_NEW);
            // ALWAYS_NEW builds a fresh Node on each resolve, while the SINGLETON Leaf inside is
            // the same object.
            var first = injector.Resolve<Node>();
            var second = injector.Resolve<Node>();
            Assert.NotSame(first, second);
            Assert.Same(first.Leaf, second.Leaf);

            var given = new Leaf();
            // The registered instance does not replace the singleton already built for direct
            // resolves, yet a newly built Node receives it.
            injector.RegisterInstance(given);
            Assert.Same(first.Leaf, injector.Resolve<Leaf>());
            Assert.Same(given, injector.Resolve<Node>().Leaf);

            // Resolving an unregistered type throws, and so does a registered type whose
            // constructor needs one.
            Assert.Throws<InjectionException>(() => injector.Resolve<Unregistered>());
            injector.RegisterType<Orphan>(ResolveType.ALWAYS_NEW);
            Assert.Throws<InjectionException>(() => injector.Resolve<Orphan>());
        }

        [Fact]
        public void ResultMessage_ApiResultCodeMessage()
        {
            // Code 0 gives Success whatever the text; 701 and 900 use fixed messages, 703 takes
            // the given text and an unknown code such as 42 reads Unknown error, each tagged with
            // its code.
            Assert.Equal("Success", ResultMessage.ApiResultCodeMessage(0, "ok"));
            Assert.Equal("(Fail)(API) Fail to found service (701)", ResultMessage.ApiResultCodeMessage(701, "text"));
            Assert.Equal("(Fail)(API) text (703)", ResultMessage.ApiResultCodeMessage(703, "text"));
            Assert.Equal("(Fail)(API) Fail to request to server, because of server internal error (900)", ResultMessage.ApiResultCodeMessage(900, "text"));
            Assert.Equal("(Fail)(API) Unknown error (42)", ResultMessage.ApiResultCodeMessage(42, "text"));
        }

        [Fact]
        public void MetafileParser_RejectsInvalidJsonAndMissingKeys()
        {
            var parser = new MetafileParser();
            ParsedData Parse(string json) => parser.Parse(Encoding.UTF8.GetBytes(json), new DownloadConfig());

            // Broken JSON and a document without pubdate and checksum_algorithm both return null;
            // a complete document whose install entry lists no files parses but is flagged
            // IsFileNotFound.
            Assert.Null(Parse("{ not json"));
            Assert.Null(Parse("{\"projectName\":\"Game\",\"install\":[]}"));
            Assert.True(Parse("{\"projectName\":\"Game\",\"pubdate\":\"1\",\"checksum_algorithm\":\"crc32\",\"install\":[{\"rootpath\":\"/\"}]}").IsFileNotFound);
        }

        [Fact]
        public void NativeManager_ReadsLocaleOsAndFreeSpace()
        {
            var collector = new DeviceInfoCollector();
            // On Unix the OS version must begin with "Linux "; elsewhere the empty prefix always
            // matches. The locale must begin with the language and end with the country code.
            Assert.StartsWith(Environment.OSVersion.Platform == PlatformID.Unix ? "Linux " : "", collector.OsVersion);
            Assert.StartsWith(collector.Language, collector.Locale);
            Assert.EndsWith(collector.CountryCode, collector.Locale);

            // An empty string means the free space was read; for a missing folder the call returns
            // the system's error text instead.
            Assert.Equal("", NativeManager.GetAvailableDiskSpace("/", out var free));
            Assert.True(free > 0);
            Assert.Contains("No such file", NativeManager.GetAvailableDiskSpace("/no/such/folder", out _));
        }
    }
}
