using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace PhysicalTherapyExercises
{
	public sealed partial class App : Application
	{
		/// <summary>
		/// The Crashes callbacks and events are assigned before AppCenter.Start, so they are in
		/// place when the SDK starts and sends reports.
		/// </summary>
		public App()
		{
			Current.UnhandledException += Current_UnhandledException;

			Microsoft.AppCenter.Crashes.Crashes.GetErrorAttachments = (Microsoft.AppCenter.Crashes.ErrorReport report) =>
			{
				//  The call we are passing into Task.Run() starts a new thread that doesn't stop the UI thread from continuing to execute.
				//  The behavior of the UI thread after an unhandled exception seems to be to throw it again and again until something
				//  somewhere stops it.  This occurs on the main application thread, not the thread we just started to catch the log text.
				//  It doesn't help to launch another thread from within the unhandled exception callback!  Not because that's the wrong
				//  architecture, but because it doesn't appear that there's any point to doing anything at all in the main thread inside
				//  the catch clause.  So I don't.  The ending code might obtain the updated log text, but the main thread keeps looping
				//  around the catch clause and crashing over and over even though we don't do anything there.

				//  In any case, I tried all kinds of approaches to get the Unhandled Exception log to log properly, including actually
				//  opening an ErrorDialog and sending the crash log, which is what we originally wanted.  Nothing seems to work inside
				//  the unhandled exception callback but this.

				//  For whatever reason, if we wait a little while, we get the proper log text.  Hooray!  Deliver it sometime after
				//  the unhandled exception call chain has a chance to run.
				Task.Run(() => { return GetCrashLog(); });
				// After the pause the attachment takes whatever CrashLogText holds then: the
				// previous log if GetCrashLog has finished, its earlier value if not, or null if
				// the read failed.
				Thread.Sleep(1000);

				//  The order of operations in this class matters greatly for it's proper initialization -- it's expected that the
				//  launching thread will be blocked while this startup process takes place, since later threads may try to access
				//  this class that wouldn't have been properly initialized.  GetErrorAttachments is invoked in response to an
				//  an unhandled exception, but GetCrashLog attempts to read the log file, opening the possibility of a deadlock in
				//  this situation.

				return new[]
				{
					ErrorAttachmentLog.AttachmentWithText(CrashLogText, string.Format("PTE crash log {0}.txt", DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"))),
				};
			};

			Microsoft.AppCenter.Crashes.Crashes.ShouldProcessErrorReport = (Microsoft.AppCenter.Crashes.ErrorReport report) =>
			{
				//  Default behavior.  Probably never need this callback.
				return true;
			};

			Microsoft.AppCenter.Crashes.Crashes.ShouldAwaitUserConfirmation = () =>
			{
				//  Default behavior.  Probably never need this callback.
				return true;
			};

			Microsoft.AppCenter.Crashes.Crashes.FailedToSendErrorReport += (sender, e) =>
			{
			};
			Microsoft.AppCenter.Crashes.Crashes.SendingErrorReport += (sender, e) =>
			{
			};
			Microsoft.AppCenter.Crashes.Crashes.SentErrorReport += (sender, e) =>
			{
			};

			AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;
			AppCenter.Start("<APP_CENTER_APP_SECRET>", typeof(Analytics), typeof(Crashes));

			try
			{
				InitializeComponent();
				Suspending += OnSuspending;
			}
			catch (Exception e)
			{
				var log = string.Format("App.InitializeComponent: {0}", e.Message);
				Task.Run(() => { return Log(log); });
				throw new Exception(log);
			}
		}

		public static bool WaitForPermission { get; set; } = false;
		public static StorageFile LogFile { get; private set; } = null;
		/// <summary>
		/// Filled by GetCrashLog with the log left by the previous run; null when that read failed.
		/// </summary>
		public static String CrashLogText { get; set; } = "";

		/// <summary>
		/// Reads the log left in PTE.log, then LogClear replaces the file with a new one holding
		/// only the header, so each run starts its own log.
		/// </summary>
		public static async Task GetCrashLog()
		{
			try
			{
				LogFile = await ApplicationData.Current.LocalFolder.CreateFileAsync("PTE.log", CreationCollisionOption.OpenIfExists);
				if (LogFile != null)
				{
					CrashLogText = await FileIO.ReadTextAsync(LogFile);
					await LogClear();
				}
			}
			catch (Exception)
			{
				CrashLogText = null;	//  Nothing more we can do
				LogFile = null;
			}
		}

		/// <summary>
		/// Appends one line ending in CRLF. When no file has been opened yet in this run, PTE.log
		/// is recreated first, which discards its earlier content.
		/// </summary>
		public static async Task Log(string text)
		{
			if (LogFile == null)
			{
				try
				{
					LogFile = await ApplicationData.Current.LocalFolder.CreateFileAsync("PTE.log", CreationCollisionOption.ReplaceExisting);
				}
				catch (Exception)
				{
					LogFile = null;
				}
			}

			try
			{
				if (LogFile != null)
				{
					await FileIO.AppendTextAsync(LogFile, text + "\r\n");
				}
			}
			catch (Exception e)
			{
				if (!text.StartsWith("App.Log \""))	//  Log the failure once, not the failure to log it
					await Log(string.Format("App.Log \"{0}\" \r\n{1}\r\n{2}",  text, e.Message, e.StackTrace));
			}
		}

		/// <summary>
		/// Deletes and recreates PTE.log, then writes a header with the start time. A failed delete
		/// is ignored, since ReplaceExisting overwrites the file anyway.
		/// </summary>
		public static async Task LogClear()
		{
			try
			{
				if (LogFile != null)
				{
					await LogFile.DeleteAsync();
				}
			}
			catch (Exception)
			{
				//  Ignore silently
			}

			try
			{
				LogFile = await ApplicationData.Current.LocalFolder.CreateFileAsync("PTE.log", CreationCollisionOption.ReplaceExisting);
			}
			catch (Exception)
			{
				LogFile = null;	//  Nothing more we can do
			}

			var log = "Physical Therapy Exercises Log" + "\r\n" +
					  "Started: " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\r\n";
			await FileIO.WriteTextAsync(LogFile, log);
		}

		private void Current_UnhandledException(object _, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
		{
			var log = string.Format("\r\nApp Unhandled Exception:\r\n{0}", e.Message);
			// The exception's own message is added only when it is not empty and differs from the
			// event's message.
			if (!string.IsNullOrEmpty(e.Exception.Message) && e.Message != e.Exception.Message)
			{
				log = log + "\r\n" + e.Exception.Message;
			}

			if (e.Exception.StackTrace != null)
			{
				log = log + "\r\n" + e.Exception.StackTrace;
			}
			Task.Run(() => { return Log(log); }).Wait();	//  The app ends after this handler: the log is written first
		}

		protected override void OnLaunched(LaunchActivatedEventArgs e)
		{
			try
			{
				if (e == null)
				{
					throw new Exception("App.OnLaunched e == null");
				}

				// The frame is created once. A later launch reuses it and keeps the page it
				// already shows.
				Frame rootFrame = Window.Current.Content as Frame;

				if (rootFrame == null)
				{
					rootFrame = new Frame();
					rootFrame.NavigationFailed += OnNavigationFailed;

					Window.Current.Content = rootFrame;
				}

				// A prelaunched app gets its frame but neither navigates nor activates the window
				// until a real launch.
				if (!e.PrelaunchActivated)
				{
					if (rootFrame.Content == null)
					{
						rootFrame.Navigate(typeof(MainPage), e.Arguments);
					}
					Window.Current.Activate();
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		void OnNavigationFailed(object _, NavigationFailedEventArgs e)
		{
			throw new Exception("Failed to load Page " + e.SourcePageType.FullName);
		}

		private void OnSuspending(object _, SuspendingEventArgs e)
		{
			// The deferral is completed at once, so nothing is saved on suspend.
			e.SuspendingOperation.GetDeferral().Complete();
		}
	}
}
