// Stand-in for the AppCenter SDK (Microsoft.AppCenter.Crashes): written for this project because the
// AppCenter NuGet packages are not served here. Only what the project calls. Nothing goes over the
// network: "sending" a report keeps it in a local folder. Files, under the app's local data folder:
//   AppCenter\pending\ID.json    a crash of an earlier session, waiting for the user's answer
//   AppCenter\sent\ID\           a sent crash report or tracked error (report.json + attachment files)
//   AppCenter\always-send        present once the user answered AlwaysSend

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend,
    }

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);
    public delegate bool ShouldProcessErrorReportCallback(ErrorReport report);
    public delegate bool ShouldAwaitUserConfirmationCallback();
    public delegate void SendingErrorReportEventHandler(object sender, SendingErrorReportEventArgs e);
    public delegate void SentErrorReportEventHandler(object sender, SentErrorReportEventArgs e);
    public delegate void FailedToSendErrorReportEventHandler(object sender, FailedToSendErrorReportEventArgs e);

    public class SendingErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; internal set; }
    }

    public class ErrorReport
    {
        public string Id { get; internal set; }
        public DateTimeOffset AppStartTime { get; internal set; }
        public DateTimeOffset AppErrorTime { get; internal set; }
        public Device Device { get; internal set; }
        public string StackTrace { get; internal set; }

        internal ErrorReport()
        {
        }
    }

    public class ErrorAttachmentLog
    {
        internal string Text { get; private set; }
        internal string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Text = text ?? "", FileName = fileName ?? "attachment.txt" };
        }
    }

    public static class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }
        public static ShouldProcessErrorReportCallback ShouldProcessErrorReport { get; set; }
        public static ShouldAwaitUserConfirmationCallback ShouldAwaitUserConfirmation { get; set; }

        public static event SendingErrorReportEventHandler SendingErrorReport;
        public static event SentErrorReportEventHandler SentErrorReport;
        public static event FailedToSendErrorReportEventHandler FailedToSendErrorReport;

        private static readonly object Gate = new object();
        private static bool started;
        private static DateTimeOffset startTime;
        private static ErrorReport lastSessionReport;

        // Called by AppCenter.Start: watches for the crash of this session, then looks at what the
        // earlier sessions left and sends it at once when the user need not be asked.
        internal static void Start()
        {
            lock (Gate)
            {
                if (started)
                {
                    return;
                }
                started = true;
                startTime = DateTimeOffset.Now;
            }
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            List<StoredReport> pending = ReadPending();
            lastSessionReport = pending.OrderBy(r => r.AppErrorTime).Select(r => r.ToReport()).LastOrDefault();
            if (pending.Count > 0 && (File.Exists(Path.Combine(Root(), "always-send")) || ShouldAwaitUserConfirmation?.Invoke() != true))
            {
                SendAll(pending);
            }
        }

        /// <summary>
        /// This is true whenever any report was in the pending folder at start, so an unanswered
        /// crash from an older session still gives true after a later session that ended cleanly;
        /// AppCenter answers only for the session just before this one.
        /// </summary>
        public static Task<bool> HasCrashedInLastSessionAsync()
        {
            return Task.FromResult(lastSessionReport != null);
        }

        public static Task<ErrorReport> GetLastSessionCrashReportAsync()
        {
            return Task.FromResult(lastSessionReport);
        }

        // The user's answer about the crash reports waiting in the pending folder.
        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
            if (!started)
            {
                return;
            }
            List<StoredReport> pending = ReadPending();
            if (userConfirmation == UserConfirmation.DontSend)
            {
                foreach (StoredReport stored in pending)
                {
                    TryDelete(PendingFile(stored.Id));
                }
                return;
            }
            if (userConfirmation == UserConfirmation.AlwaysSend)
            {
                try
                {
                    Directory.CreateDirectory(Root());
                    File.WriteAllText(Path.Combine(Root(), "always-send"), "AlwaysSend");
                }
                catch (Exception)
                {
                }
            }
            SendAll(pending);
        }

        // A handled error: kept at once as sent, with its properties and attachments; nobody is asked.
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            if (!started || exception == null)
            {
                return;
            }
            try
            {
                StoredReport stored = StoredReport.Make(exception.ToString());
                stored.Properties = properties == null ? null : new Dictionary<string, string>(properties);
                WriteSent(stored, attachments);
            }
            catch (Exception)
            {
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                StoredReport stored = StoredReport.Make(e.ExceptionObject?.ToString() ?? "");
                lock (Gate)
                {
                    Directory.CreateDirectory(Path.Combine(Root(), "pending"));
                    File.WriteAllText(PendingFile(stored.Id), JsonSerializer.Serialize(stored, JsonOptions));
                }
            }
            catch (Exception)
            {
            }
        }

        private static void SendAll(List<StoredReport> pending)
        {
            foreach (StoredReport stored in pending)
            {
                ErrorReport report = stored.ToReport();
                if (ShouldProcessErrorReport != null && !ShouldProcessErrorReport(report))
                {
                    TryDelete(PendingFile(stored.Id));
                    continue;
                }
                // These events fire synchronously inside Start or NotifyUserConfirmation, and
                // FailedToSendErrorReport fires only when writing the local files fails; AppCenter
                // raises them around its network upload, so there they can come later and can
                // report upload failures.
                SendingErrorReport?.Invoke(null, new SendingErrorReportEventArgs { Report = report });
                try
                {
                    IEnumerable<ErrorAttachmentLog> attachments = GetErrorAttachments?.Invoke(report);
                    WriteSent(stored, attachments?.Where(a => a != null).ToArray());
                    File.Delete(PendingFile(stored.Id));
                }
                catch (Exception)
                {
                    FailedToSendErrorReport?.Invoke(null, new FailedToSendErrorReportEventArgs { Report = report });
                    continue;
                }
                SentErrorReport?.Invoke(null, new SentErrorReportEventArgs { Report = report });
            }
        }

        private static void WriteSent(StoredReport stored, ErrorAttachmentLog[] attachments)
        {
            lock (Gate)
            {
                string folder = Path.Combine(Root(), "sent", stored.Id);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "report.json"), JsonSerializer.Serialize(stored, JsonOptions));
                int number = 0;
                foreach (ErrorAttachmentLog attachment in attachments ?? Array.Empty<ErrorAttachmentLog>())
                {
                    number++;
                    string name = SafeFileName(attachment.FileName);
                    if (name == "report.json" || File.Exists(Path.Combine(folder, name)))
                    {
                        name = number + " " + name;
                    }
                    File.WriteAllText(Path.Combine(folder, name), attachment.Text, Encoding.UTF8);
                }
            }
        }

        private static List<StoredReport> ReadPending()
        {
            List<StoredReport> reports = new List<StoredReport>();
            lock (Gate)
            {
                try
                {
                    string folder = Path.Combine(Root(), "pending");
                    if (!Directory.Exists(folder))
                    {
                        return reports;
                    }
                    foreach (string file in Directory.GetFiles(folder, "*.json"))
                    {
                        try
                        {
                            StoredReport stored = JsonSerializer.Deserialize<StoredReport>(File.ReadAllText(file));
                            if (stored != null && stored.Id == Path.GetFileNameWithoutExtension(file))
                            {
                                reports.Add(stored);
                            }
                        }
                        catch (Exception)
                        {
                            TryDelete(file);    // unreadable: nothing to report
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return reports;
        }

        // The AppCenter folder inside the app's local data folder, looked up only when it is needed.
        private static string Root()
        {
            string local = Windows.Storage.ApplicationData.Current.LocalFolder.Path;
            if (Path.DirectorySeparatorChar != '\\')
            {
                local = local.Replace('\\', Path.DirectorySeparatorChar);
            }
            return Path.Combine(local, "AppCenter");
        }

        private static string PendingFile(string id)
        {
            return Path.Combine(Root(), "pending", id + ".json");
        }

        private static string SafeFileName(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToArray();
            string safe = new string(name.Select(c => invalid.Contains(c) || char.IsControl(c) ? '-' : c).ToArray()).Trim();
            return safe.Length == 0 ? "attachment.txt" : safe;
        }

        private static void TryDelete(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception)
            {
            }
        }

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { WriteIndented = true };

        // A report as it is kept in a file.
        private sealed class StoredReport
        {
            public string Id { get; set; }
            public DateTimeOffset AppStartTime { get; set; }
            public DateTimeOffset AppErrorTime { get; set; }
            public string StackTrace { get; set; }
            public Dictionary<string, string> DeviceInfo { get; set; }
            public Dictionary<string, string> Properties { get; set; }

            public static StoredReport Make(string stackTrace)
            {
                Microsoft.AppCenter.Device device = Microsoft.AppCenter.Device.Current();
                return new StoredReport
                {
                    Id = Guid.NewGuid().ToString(),
                    AppStartTime = startTime,
                    AppErrorTime = DateTimeOffset.Now,
                    StackTrace = stackTrace,
                    DeviceInfo = new Dictionary<string, string>
                    {
                        { "AppNamespace", device.AppNamespace },
                        { "AppVersion", device.AppVersion },
                        { "Locale", device.Locale },
                        { "Model", device.Model },
                        { "ScreenSize", device.ScreenSize },
                        { "OsName", device.OsName },
                        { "OsBuild", device.OsBuild },
                    },
                };
            }

            public ErrorReport ToReport()
            {
                Dictionary<string, string> d = DeviceInfo ?? new Dictionary<string, string>();
                string Get(string key) => d.TryGetValue(key, out string value) && value != null ? value : "";
                return new ErrorReport
                {
                    Id = Id,
                    AppStartTime = AppStartTime,
                    AppErrorTime = AppErrorTime,
                    StackTrace = StackTrace ?? "",
                    Device = new Microsoft.AppCenter.Device
                    {
                        AppNamespace = Get("AppNamespace"),
                        AppVersion = Get("AppVersion"),
                        Locale = Get("Locale"),
                        Model = Get("Model"),
                        ScreenSize = Get("ScreenSize"),
                        OsName = Get("OsName"),
                        OsBuild = Get("OsBuild"),
                    },
                };
            }
        }
    }
}
