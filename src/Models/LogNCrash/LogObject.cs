/*
 * Describes one log entry: a level, a log type fixed at construction, a JSON object of custom
 * fields and a text body.
 */
using LitJson;

namespace Fenrivia.SmartDownloader.Models.LogNCrash
{
    internal class LogObject
    {
        public LogNCrashLogLevel Level { get; set; }
        public LogNCrashLogType  LogType { get; }
        public JsonData    CustomFields { get; set; } = new JsonData();
        public string       Body         { get; set; } = string.Empty;

        public LogObject(LogNCrashLogType logType)
        {
            LogType = logType;
        }

        public void SetCustomFieldIfAbsent(string key, string value)
        {
            // Existing keys win, so a second call with the same key keeps the first value.
            if (CustomFields.ContainsKey(key)) {
                return;
            }
            CustomFields[key] = value;
        }
    }
}
