// Stand-in for the AppCenter SDK (Microsoft.AppCenter core and Microsoft.AppCenter.Analytics):
// written for this project because the AppCenter NuGet packages are not served here.
// Only what the project calls. Nothing goes over the network; Analytics does nothing.

using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        None,
    }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        // Starts the given services. Only Crashes has behaviour here (crash reports kept in local files).
        public static void Start(string appSecret, params Type[] services)
        {
            if (services == null)
            {
                return;
            }
            foreach (Type service in services)
            {
                if (service == typeof(Crashes.Crashes))
                {
                    Crashes.Crashes.Start();
                }
            }
        }
    }

    // What the app ran on when an error report was made.
    public class Device
    {
        public string AppNamespace { get; internal set; } = "";
        public string AppVersion { get; internal set; } = "";
        public string Locale { get; internal set; } = "";
        public string Model { get; internal set; } = "";
        public string ScreenSize { get; internal set; } = "";
        public string OsName { get; internal set; } = "";
        public string OsBuild { get; internal set; } = "";

        internal Device()
        {
        }

        internal static Device Current()
        {
            AssemblyName app = (Assembly.GetEntryAssembly() ?? typeof(Device).Assembly).GetName();
            return new Device
            {
                AppNamespace = app.Name ?? "",
                AppVersion = app.Version?.ToString() ?? "",
                Locale = CultureInfo.CurrentCulture.Name,
                Model = Environment.MachineName,
                ScreenSize = "unknown",
                OsName = RuntimeInformation.OSDescription,
                OsBuild = Environment.OSVersion.Version.ToString(),
            };
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    // Named in AppCenter.Start only; no events are tracked or sent.
    public static class Analytics
    {
    }
}
