/*
 * Turns LogObject entries into JSON posts to the log endpoint under /v2/log. ProcessLogObject
 * fills each object's CustomFields with SDK identity, the app key, the current transaction and
 * user ids, statistics keys and, when a collector was given, device details; both send methods run
 * it before serializing. SendAsync posts one object and SendBulkAsync posts an array of them, each
 * through a new RestApi with a 40-second timeout.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Text;
using Fenrivia.SmartDownloader.DeviceInfo;
using Fenrivia.SmartDownloader.Models.LogNCrash;
using Fenrivia.SmartDownloader.Services;
using Fenrivia.SmartDownloader.Util;
using UnityEngine;

namespace Fenrivia.SmartDownloader.Network
{
    internal class LogNCrashSender
    {
        private readonly string appkey;
        private readonly IDeviceInfoCollector collector;
        private readonly string logNCrashUrl;
        /// <summary>
        /// Shared by single and bulk sends; applied to each new RestApi before posting.
        /// </summary>
        private static readonly TimeSpan TIMEOUT = TimeSpan.FromSeconds(40.0d);

        public LogNCrashSender(string appkey, IDeviceInfoCollector collector, string logNCrashUrl)
        {
            this.appkey = appkey;
            this.collector = collector;
            this.logNCrashUrl = logNCrashUrl;
        }

        /// <summary>
        /// Mutates and returns the same object. Fields assigned directly overwrite any caller
        /// value, while relationkey and serviceName are set only if absent, so a caller's own
        /// values survive.
        /// </summary>
        private LogObject ProcessLogObject(LogObject logObject)
        {
            logObject.CustomFields["projectVersion"] = "1.7.0.0";
            logObject.CustomFields["logSource"] = "sdk";
            logObject.CustomFields["logVersion"] = "v2";
            logObject.CustomFields["sdkVersion"] = SdkVersion.VERSION;
            logObject.CustomFields["logType"] = logObject.LogType.ToString().ToLower();

            // Statistics logs use NOTHING and so carry no logLevel field at all.
            if (logObject.Level != LogNCrashLogLevel.NOTHING)
            {
                logObject.CustomFields["logLevel"] = logObject.Level.ToString().ToLower();
            }

            logObject.CustomFields["projectName"] = appkey;
            logObject.CustomFields["body"] = logObject.Body;
            logObject.CustomFields["transactionId"] = ProgressService.Instance.TransactionId;
            logObject.CustomFields["userId"] = UserId.Current;
            logObject.SetCustomFieldIfAbsent("relationkey", StatisticsService.Instance.RelationKey);
            logObject.SetCustomFieldIfAbsent("serviceName", StatisticsService.Instance.ServiceName);

            // Without a collector the device fields are left out instead of being written as
            // empty.
            if (collector != null)
            {
                logObject.CustomFields["os"] = collector.OsType;
                logObject.CustomFields["countryCode"] = collector.CountryCode;
                logObject.CustomFields["device"] = collector.DeviceName;
                logObject.CustomFields["osVersion"] = collector.OsVersion;
                logObject.CustomFields["simCountryCode"] = collector.MobileCountry;
                logObject.CustomFields["carrier"] = collector.MobileCarrier;
                logObject.CustomFields["language"] = collector.Language;
                logObject.CustomFields["locale"] = collector.Locale;
                logObject.CustomFields["localIp"] = collector.IpAddress;
                logObject.CustomFields["deviceId"] = collector.DeviceId;
                logObject.CustomFields["installationId"] = collector.InstallationId;
            }

            return logObject;
        }

        public void SendAsync(LogObject logObject, Action onComplete = null)
        {
            var url = UrlUtil.Combine(logNCrashUrl, "/v2/log");
            logObject = ProcessLogObject(logObject);
            var postData = Encoding.UTF8.GetBytes(logObject.CustomFields.ToJson());

            var restApi = new Rest.RestApi(url);
            restApi.SetTimeout(TIMEOUT);
            // The response argument is discarded, so onComplete cannot tell success from failure.
            restApi.Post(postData, (_) =>
            {
                onComplete?.Invoke();
            });
        }

        public void SendBulkAsync(MonoBehaviour monoBehaviour, IEnumerable<LogObject> logObjects)
        {
            var url = UrlUtil.Combine(logNCrashUrl, "/v2/log");

            var list = new List<JsonData>();
            // The bulk index starts at 1 and counts in enumeration order; three logs get 1, 2 and
            // 3.
            int index = 1;
            foreach (var logObject in logObjects)
            {
                LogObject processedLogObject = ProcessLogObject(logObject);
                processedLogObject.CustomFields["lncBulkIndex"] = index++;
                list.Add(processedLogObject.CustomFields);
            }

            // The whole batch is one JSON array, so it goes out in a single request.
            var jsonPostData = JsonMapper.ToJson(list);
            var postData = Encoding.UTF8.GetBytes(jsonPostData);

            var restApi = new Rest.RestApi(url);
            restApi.SetTimeout(TIMEOUT);
            // Unlike SendAsync, this overload takes the caller's MonoBehaviour and no completion
            // callback.
            restApi.Post(monoBehaviour, postData, null);
        }
    }
}
