// The game's part: starts one download through SmartDl and runs the engine's frame loop until it
// ends. Usage: SmartDl.Example SERVER_URL APPKEY SERVICE_NAME DOWN_PATH [USER_ID]
using System;
using System.Threading;
using Fenrivia.SmartDownloader;
using UnityEngine;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: SmartDl.Example SERVER_URL APPKEY SERVICE_NAME DOWN_PATH [USER_ID]");
    return 2;
}

var config = new DownloadConfig { ApiServerUrl = args[0], LogNCrashUrl = args[0] };
SmartDlLogger.OnLog += (level, line) => Console.WriteLine(line);
SmartDl.SetUserId(args.Length > 4 ? args[4] : "");

DownloadResult result = null;
SmartDl.StartDownload(args[1], args[2], args[3], config, r => result = r);
for (var frame = 1; result == null; frame++)
{
    EngineLoop.RunFrame();
    Thread.Sleep(16);
    if (frame % 30 == 0)
    {
        var progress = SmartDl.Progress;
        Console.WriteLine($"{progress.Percentage:0.0} % {progress.DownloadedBytes}/{progress.TotalFileBytes} bytes " +
                          $"{progress.CompletedFileCount}/{progress.TotalFileCount} files");
    }
}

Console.WriteLine(result);
return result.Code == ResultCode.SUCCESS || result.Code == ResultCode.SUCCESS_NO_DIFFERENCE ? 0 : 1;
