/*
 * Drives each download job end to end through SmartDl's public calls, the way a game does. Every
 * test builds its own Harness with three published files, and Harness.Run pumps the engine frame
 * loop until the completion callback arrives. Check and Start split a run in two: CheckDownload
 * works out what differs, then the parameterless StartDownload fetches it. SmartDl.Progress and
 * the logger settings are static, so each test reads progress straight after the run it means and
 * puts logger settings back before it ends.
 */
using System;
using System.IO;
using System.Linq;
using Fenrivia.SmartDownloader;
using Fenrivia.SmartDownloader.Metafile;
using UnityEngine;
using Xunit;

namespace Fenrivia.SmartDownloader.Tests
{
    /// <summary>One short test a job, each going through SmartDl as a game does.</summary>
    public class JobTests
    {
        /// <summary>
        /// Falls back to the harness config, so options set on h.Config also apply to the check.
        /// </summary>
        private static DownloadResult Check(Harness h, DownloadConfig config = null) =>
            Harness.Run(done => SmartDl.CheckDownload(Harness.Appkey, Harness.Service, h.DownPath, config ?? h.Config, done));

        /// <summary>
        /// Takes no appkey, service or folder; it continues the run a prior CheckDownload prepared
        /// and throws InvalidOperationException when there is none.
        /// </summary>
        private static DownloadResult Start() => Harness.Run(done => SmartDl.StartDownload(done));

        [Fact]
        public void StartDownload_FetchesMissingThenOnlyChangedFiles()
        {
            using var h = new Harness();

            Assert.Equal(ResultCode.SUCCESS, h.StartDownload().Code);
            Assert.Equal("top file", h.Local("top.txt"));
            Assert.Equal("second file, one folder deeper", h.Local("data/sub/b.bin"));
            Assert.Contains("\"FileName\":\"b.bin\"", h.Local("metafile"));

            Assert.Equal(ResultCode.SUCCESS_NO_DIFFERENCE, h.StartDownload().Code);

            // Publish moves the write time forward, so the publish date changes while only a.bin
            // differs, and the run counts 1 file, not 3.
            h.Publish("data/a.bin", "republished");
            Assert.Equal(ResultCode.SUCCESS, h.StartDownload().Code);
            Assert.Equal(1u, SmartDl.Progress.TotalFileCount);
            Assert.Equal("republished", h.Local("data/a.bin"));
        }

        [Fact]
        public void CheckDownload_ThenStartDownload()
        {
            using var h = new Harness();
            Assert.Throws<InvalidOperationException>(() => SmartDl.StartDownload(_ => { }));

            Assert.Equal(ResultCode.SUCCESS, Check(h).Code);
            Assert.Equal(3u, SmartDl.Progress.TotalFileCount);
            // The totals are the byte lengths of the three published texts: "top file" is 8,
            // "first file under data" 21 and "second file, one folder deeper" 30.
            Assert.Equal(8 + 21 + 30, SmartDl.Progress.TotalFileBytes);
            // The first check leaves a run open until Start, so a second check is refused with
            // ALREADY_DOWNLOADING.
            Assert.Equal(ResultCode.ALREADY_DOWNLOADING, Check(h).Code);
            Assert.Equal(ResultCode.SUCCESS, Start().Code);
            Assert.Equal("first file under data", h.Local("data/a.bin"));

            h.Publish("top.txt", "republished");
            Assert.Equal(ResultCode.SUCCESS, Check(h).Code);
            // Republishing after the check changes the server's metafile, so the start that
            // follows fails with ERROR_CHANGE_METAFILE.
            h.Publish("top.txt", "republished again");
            Assert.Equal(ResultCode.ERROR_CHANGE_METAFILE, Start().Code);
        }

        [Fact]
        public void StopDownload_CancelsAndTheNextRunWorks()
        {
            using var h = new Harness();

            var result = Harness.Run(
                done => SmartDl.StartDownload(Harness.Appkey, Harness.Service, h.DownPath, h.Config, done),
                () =>
                {
                    // Called every frame; stopping as soon as a file count is known cancels the
                    // run once its file list has been built.
                    if (SmartDl.Progress.TotalFileCount > 0)
                    {
                        SmartDl.StopDownload();
                    }
                });

            Assert.Equal(ResultCode.USER_CANCEL, result.Code);
            Assert.Equal(ResultCode.SUCCESS, h.StartDownload().Code);
            Assert.Equal("top file", h.Local("top.txt"));
        }

        [Fact]
        public void Progress_AfterADownload()
        {
            using var h = new Harness();
            h.StartDownload();
            // Only b.bin is republished, with 5 bytes, so the progress read next covers just that
            // one-file, 5-byte run.
            h.Publish("data/sub/b.bin", "12345");

            Assert.Equal(ResultCode.SUCCESS, h.StartDownload().Code);
            var progress = SmartDl.Progress;
            Assert.Equal(100f, progress.Percentage);
            Assert.True(progress.IsCompleted);
            Assert.Equal(1u, progress.CompletedFileCount);
            Assert.Equal(1u, progress.TotalFileCount);
            Assert.Equal(5, progress.TotalFileBytes);
            Assert.Equal(5, progress.DownloadedBytes);
        }

        [Fact]
        public void AddSpecifyPath_FetchesOnlyThosePaths()
        {
            using var h = new Harness();
            // A backslash path with a trailing separator is accepted; only files under data/sub
            // are fetched.
            h.Config.AddSpecifyPath("data\\sub\\");

            Assert.Equal(ResultCode.SUCCESS, h.StartDownload().Code);
            Assert.True(File.Exists(Path.Combine(h.LocalProject, "data/sub/b.bin")));
            Assert.False(File.Exists(Path.Combine(h.LocalProject, "data/a.bin")));

            var missing = new DownloadConfig { ApiServerUrl = h.Server.Url, LogNCrashUrl = h.Server.Url };
            missing.AddSpecifyPath("/nothing");
            Assert.Equal(ResultCode.ERROR_EMPTY_FILE_LIST, h.StartDownload(missing).Code);
        }

        [Fact]
        public void PatchCompareFunction_ChoosesWhatIsFetchedAgain()
        {
            using var h = new Harness();
            h.StartDownload();
            var local = Path.Combine(h.LocalProject, "top.txt");

            // "TOP FILE" keeps the 8-byte length, so SAVED_INFORMATION sees no difference, while
            // INTERGRITY catches the edit and fetches the file again.
            File.WriteAllText(local, "TOP FILE");
            h.Config.PatchCompareFunction = PatchCompareType.SAVED_INFORMATION;
            Assert.Equal(ResultCode.SUCCESS_NO_DIFFERENCE, h.StartDownload().Code);
            Assert.Equal("TOP FILE", File.ReadAllText(local));

            h.Config.PatchCompareFunction = PatchCompareType.INTERGRITY;
            Assert.Equal(ResultCode.SUCCESS, h.StartDownload().Code);
            Assert.Equal("top file", File.ReadAllText(local));

            // "top" is 3 bytes against the 8 saved, and this mode fetches the file again.
            File.WriteAllText(local, "top");
            h.Config.PatchCompareFunction = PatchCompareType.SAVED_INFORMATION_AND_SIMPLE_FILE_SCAN;
            Assert.Equal(ResultCode.SUCCESS, h.StartDownload().Code);
            Assert.Equal("top file", File.ReadAllText(local));

#pragma warning disable CS0618
            // The obsolete CheckOption, its warning silenced, is mapped onto PatchCompareFunction
            // as SAVED_INFORMATION, so the same-length edit again goes unnoticed.
            h.Config.CheckOption = PatchCheckOption.CHECK_LIST_WITH_SAVED_DATA;
#pragma warning restore CS0618
            File.WriteAllText(local, "TOP FILE");
            Assert.Equal(ResultCode.SUCCESS_NO_DIFFERENCE, h.StartDownload().Code);
            Assert.Equal(PatchCompareType.SAVED_INFORMATION, h.Config.PatchCompareFunction);
        }

        [Fact]
        public void ClearUnusedResources_DeletesWhatTheServerNoLongerLists()
        {
            using var h = new Harness();
            h.StartDownload();
            // Deleting straight from the content folder, unlike Unpublish, lets the folder's write
            // time and so the publish date change.
            File.Delete(Path.Combine(h.ProjectFolder, "data/sub/b.bin"));
            h.Config.ClearUnusedResources = true;

            h.StartDownload();
            // The emptied data/sub folder is removed too, while a.bin, still listed, stays.
            Assert.False(Directory.Exists(Path.Combine(h.LocalProject, "data/sub")));
            Assert.True(File.Exists(Path.Combine(h.LocalProject, "data/a.bin")));
        }

        [Fact]
        public void UseStreamingAssets_SkipsAFileTheGameShips()
        {
            using var h = new Harness();
            h.StartDownload();
            File.Delete(Path.Combine(h.LocalProject, "top.txt"));
            // With UseStreamingAssets set, this same-text copy makes the deleted local top.txt
            // count as present, so nothing is fetched.
            var shipped = Path.Combine(Application.streamingAssetsPath, "top.txt");
            File.WriteAllText(shipped, "top file");
            h.Config.UseStreamingAssets = true;
            try
            {
                Assert.Equal(ResultCode.SUCCESS_NO_DIFFERENCE, h.StartDownload().Code);
                Assert.False(File.Exists(Path.Combine(h.LocalProject, "top.txt")));
            }
            finally
            {
                // The streaming assets folder lies outside the harness's temp root, so Dispose
                // would not remove this file.
                File.Delete(shipped);
            }
        }

        [Fact]
        public void FailsOverToTheSubContentAddress()
        {
            using var h = new Harness();
            // FreePort releases its port, so requests to the main content address fail and the sub
            // address must serve the files.
            h.Server.CdnUrl = $"http://127.0.0.1:{Harness.FreePort()}/cdn";

            Assert.Equal(ResultCode.SUCCESS, h.StartDownload().Code);
            Assert.Equal("top file", h.Local("top.txt"));
        }

        [Fact]
        public void Errors_ReachTheGame()
        {
            using var h = new Harness();
            // Empty or null appkey, service or folder throw ArgumentException at the call instead
            // of coming back through the callback.
            Assert.Throws<ArgumentException>(() => SmartDl.StartDownload("", Harness.Service, h.DownPath, _ => { }));
            Assert.Throws<ArgumentException>(() => SmartDl.StartDownload(Harness.Appkey, null, h.DownPath, _ => { }));
            Assert.Throws<ArgumentException>(() => SmartDl.CheckDownload(Harness.Appkey, Harness.Service, "", _ => { }));

            // The server rejects the appkey with API code 700, which returns as ERROR_REQUEST_API
            // with the code in the message.
            var unknown = h.StartDownload(appkey: "unknown");
            Assert.Equal(ResultCode.ERROR_REQUEST_API, unknown.Code);
            Assert.Contains("Fail to verify appkey (700)", unknown.Message);

            var nobody = new DownloadConfig { ApiServerUrl = $"http://127.0.0.1:{Harness.FreePort()}", LogNCrashUrl = h.Server.Url };
            Assert.Equal(ResultCode.ERROR_RESPONSE_API, h.StartDownload(nobody).Code);

            Assert.Equal(ResultCode.SUCCESS, Check(h).Code);
            // Unpublish keeps the publish date, so the checked metafile still lists a.bin and
            // fetching it hits an error status.
            h.Unpublish("data/a.bin");
            Assert.Equal(ResultCode.ERROR_HTTP_STATUS_CODE, Start().Code);
        }

        [Fact]
        public void Logs_ReachTheCollectorAndTheGame()
        {
            using var h = new Harness();
            SmartDl.SetUserId("u-1");
            h.StartDownload();
            // Single requires exactly one statistics line in the server's log, carrying the user
            // id set before the run.
            var statistics = File.ReadLines(h.LogFile).Single(line => line.Contains("\"logType\":\"statistics\""));
            Assert.Contains("\"userId\":\"u-1\"", statistics);
            Assert.Contains("\"success\":true", statistics);
            Assert.Contains("\"resultCode\":\"0\"", statistics);

            var lines = 0;
            Action<SmartDlLogger.LogLevel, string> count = (level, line) => lines++;
            SmartDlLogger.OnLog += count;
            // Only the message sent after the level drops to Debug reaches the handler, so the
            // count is 1; level and handler are restored before the assert, as both are static.
            SmartDlLogger.Debug("hidden at the default level");
            SmartDlLogger.CurrentLevel = SmartDlLogger.LogLevel.Debug;
            SmartDlLogger.Debug("shown");
            SmartDlLogger.CurrentLevel = SmartDlLogger.LogLevel.Error;
            SmartDlLogger.OnLog -= count;
            Assert.Equal(1, lines);
        }
    }
}
